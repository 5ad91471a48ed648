// Engine stand-in for Unity's physics: the colliders and their world shapes (plain; written from the game's calls).
namespace UnityEngine
{
	// A collider's shape in world space: a capsule (the segment a-b swept by radius; a sphere when
	// a == b) or an oriented box (centre a, rotation, half-extents; radius 0).
	internal struct Shape
	{
		public bool box;
		public Vector3 a;
		public Vector3 b;
		public float radius;
		public Quaternion rotation;
		public Quaternion inverse;
		public Vector3 extents;

		public static Shape Capsule(Vector3 a, Vector3 b, float radius)
		{
			Shape s = new Shape();
			s.a = a;
			s.b = b;
			s.radius = Mathf.Max(radius, 0f);
			s.rotation = s.inverse = Quaternion.identity;
			return s;
		}

		// A capsule of the given total height along a unit axis (a sphere when height <= 2 radius).
		public static Shape Along(Vector3 centre, Vector3 axis, float height, float radius)
		{
			float half = Mathf.Max(height * 0.5f - radius, 0f);
			return Capsule(centre - axis * half, centre + axis * half, radius);
		}

		public static Shape Box(Vector3 centre, Quaternion rotation, Vector3 extents)
		{
			Shape s = new Shape();
			s.box = true;
			s.a = s.b = centre;
			s.rotation = rotation;
			s.inverse = Quaternion.Inverse(rotation);
			s.extents = extents;
			return s;
		}

		public Shape Moved(Vector3 offset)
		{
			Shape s = this;
			s.a += offset;
			s.b += offset;
			return s;
		}

		public Vector3 Axis(int i)
		{
			return rotation * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);
		}

		public Bounds bounds
		{
			get
			{
				if (!box)
				{
					Bounds capsule = new Bounds(a, Vector3.zero);
					capsule.Encapsulate(b);
					capsule.extents += Vector3.one * radius;
					return capsule;
				}
				Vector3 reach = Vector3.zero;
				for (int i = 0; i < 3; i++)
				{
					Vector3 v = Axis(i) * (i == 0 ? extents.x : i == 1 ? extents.y : extents.z);
					reach += new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
				}
				return new Bounds(a, reach * 2f);
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Collider()
		{
			Physics.Register(this);
		}

		// The rigidbody on this object or the nearest ancestor.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null)
					{
						return body;
					}
				}
				return null;
			}
		}

		public Bounds bounds
		{
			get
			{
				Shape s;
				return GetShape(out s) ? s.bounds : new Bounds(transform.position, Vector3.zero);
			}
		}

		internal bool Live
		{
			get { return enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy; }
		}

		// The world shape; false when the collider is empty (scaled to zero on some axis).
		internal virtual bool GetShape(out Shape shape)
		{
			shape = default(Shape);
			return false;
		}

		internal bool WorldScale(out Vector3 scale)
		{
			Vector3 s = transform.lossyScale;
			scale = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
			return scale.x > 1e-6f && scale.y > 1e-6f && scale.z > 1e-6f;
		}

		internal bool BoxShape(Vector3 center, Vector3 size, out Shape shape)
		{
			Vector3 s;
			shape = default(Shape);
			if (!WorldScale(out s))
			{
				return false;
			}
			Vector3 half = Vector3.Scale(new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)), s) * 0.5f;
			shape = Shape.Box(transform.TransformPoint(center), transform.rotation, half);
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool GetShape(out Shape shape)
		{
			return BoxShape(center, size, out shape);
		}
	}

	// A mesh collider stands in as its box.
	public class MeshCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool GetShape(out Shape shape)
		{
			return BoxShape(center, size, out shape);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool GetShape(out Shape shape)
		{
			Vector3 s;
			shape = default(Shape);
			if (!WorldScale(out s))
			{
				return false;
			}
			Vector3 c = transform.TransformPoint(center);
			shape = Shape.Capsule(c, c, radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
			return true;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		// The axis of the capsule: 0 = X, 1 = Y, 2 = Z.
		public int direction = 1;

		internal override bool GetShape(out Shape shape)
		{
			Vector3 s;
			shape = default(Shape);
			if (!WorldScale(out s))
			{
				return false;
			}
			int d = direction == 0 || direction == 2 ? direction : 1;
			float along = d == 0 ? s.x : d == 1 ? s.y : s.z;
			float across = d == 0 ? Mathf.Max(s.y, s.z) : d == 1 ? Mathf.Max(s.x, s.z) : Mathf.Max(s.x, s.y);
			Vector3 axis = transform.rotation * (d == 0 ? Vector3.right : d == 1 ? Vector3.up : Vector3.forward);
			float r = radius * across;
			shape = Shape.Along(transform.TransformPoint(center), axis, height * along, r);
			return true;
		}
	}
}
