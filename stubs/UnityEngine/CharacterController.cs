// Engine stand-in for Unity's physics: the character controller, an upright capsule that slides (plain; written from the game's calls).
using System.Collections.Generic;

namespace UnityEngine
{
	public class CharacterController : Collider
	{
		public float height = 2f;
		public float radius = 0.5f;
		public Vector3 center = Vector3.zero;
		public float slopeLimit = 45f;
		public float stepOffset = 0.3f;
		public float skinWidth = 0.08f;
		public bool detectCollisions = true;

		CollisionFlags flags;
		Vector3 moved;

		public bool isGrounded
		{
			get { return (flags & CollisionFlags.Below) != 0; }
		}

		public CollisionFlags collisionFlags
		{
			get { return flags; }
		}

		public Vector3 velocity
		{
			get { return moved; }
		}

		// The capsule stays upright whatever the rotation of the object.
		internal override bool GetShape(out Shape shape)
		{
			Vector3 s;
			shape = default(Shape);
			if (!WorldScale(out s))
			{
				return false;
			}
			shape = Shape.Along(transform.TransformPoint(center), Vector3.up, height * s.y, radius * Mathf.Max(s.x, s.z));
			return true;
		}

		// Moves by motion in sub-steps of at most half the radius, pushing out of the solid colliders
		// met after each one; reports where it touched and sends OnControllerColliderHit per collider.
		public CollisionFlags Move(Vector3 motion)
		{
			if (!enabled || destroyed || !gameObject.activeInHierarchy)
			{
				return CollisionFlags.None;
			}
			Vector3 start = transform.position;
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			Shape shape;
			float size = GetShape(out shape) ? shape.radius : radius;
			int steps = Mathf.Clamp(Mathf.CeilToInt(motion.magnitude / Mathf.Max(size * 0.5f, 0.01f)), 1, 200);
			CollisionFlags result = CollisionFlags.None;
			for (int i = 1; i <= steps; i++)
			{
				transform.position += motion / steps;
				result |= Collide(motion / steps, motion, motion.magnitude * i / steps, hits);
			}
			flags = result;
			moved = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
			foreach (ControllerColliderHit hit in hits)
			{
				if (!gameObject.destroyed)
				{
					gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
				}
			}
			return result;
		}

		// Pushes the capsule out of what it overlaps (up to a tiny gap): straight up on walkable
		// ground, so it does not creep down slopes, along the contact normal otherwise.
		CollisionFlags Collide(Vector3 step, Vector3 motion, float travelled, List<ControllerColliderHit> hits)
		{
			CollisionFlags result = CollisionFlags.None;
			float walkable = Mathf.Max(Mathf.Cos(slopeLimit * Mathf.Deg2Rad), 0.01f);
			for (int pass = 0; pass < 4; pass++)
			{
				Shape self;
				if (!GetShape(out self))
				{
					return result;
				}
				Bounds area = self.bounds;
				area.extents += Vector3.one * Physics.Skin;
				bool pushed = false;
				foreach (KeyValuePair<Collider, Shape> e in Physics.Shapes(Physics.AllLayers))
				{
					Collider c = e.Key;
					if (c == this || c.isTrigger || !area.Intersects(e.Value.bounds) || Physics.Ignored(this, c))
					{
						continue;
					}
					Vector3 n, p;
					float sep = Physics.Separation(self, e.Value, out n, out p);
					if (sep >= Physics.Skin || (sep >= Physics.Gap && Vector3.Dot(step, n) >= 0f))
					{
						continue;
					}
					result |= n.y > 0.7f ? CollisionFlags.Below : n.y < -0.7f ? CollisionFlags.Above : CollisionFlags.Sides;
					if (!hits.Exists(h => h.collider == c))
					{
						hits.Add(new ControllerColliderHit(this, c, p, n, motion.normalized, travelled));
					}
					if (sep < Physics.Gap)
					{
						float depth = Physics.Gap - sep;
						Vector3 push = n.y >= walkable ? Vector3.up * (depth / n.y) : n * depth;
						transform.position += push;
						self = self.Moved(push);
						pushed = true;
					}
				}
				if (!pushed)
				{
					break;
				}
			}
			return result;
		}
	}
}
