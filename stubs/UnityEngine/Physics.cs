// Engine stand-in for Unity's physics: queries, rigid body steps and trigger messages (plain; written from the game's calls).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[System.Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4,
		CollidedSides = 1,
		CollidedAbove = 2,
		CollidedBelow = 4
	}

	public struct RaycastHit
	{
		Vector3 m_Point;
		Vector3 m_Normal;
		float m_Distance;
		Collider m_Collider;

		internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
		{
			m_Point = point;
			m_Normal = normal;
			m_Distance = distance;
			m_Collider = collider;
		}

		public Vector3 point
		{
			get { return m_Point; }
			set { m_Point = value; }
		}

		public Vector3 normal
		{
			get { return m_Normal; }
			set { m_Normal = value; }
		}

		public float distance
		{
			get { return m_Distance; }
			set { m_Distance = value; }
		}

		public Collider collider
		{
			get { return m_Collider; }
		}

		public Transform transform
		{
			get { return m_Collider != null ? m_Collider.transform : null; }
		}

		public Rigidbody rigidbody
		{
			get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
		}
	}

	public struct ContactPoint
	{
		internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
		{
			this.point = point;
			this.normal = normal;
			this.thisCollider = thisCollider;
			this.otherCollider = otherCollider;
		}

		public Vector3 point { get; private set; }
		// Points out of the other collider, towards this one.
		public Vector3 normal { get; private set; }
		public Collider thisCollider { get; private set; }
		public Collider otherCollider { get; private set; }
	}

	// What OnCollisionEnter receives: the other collider and where they met.
	public class Collision
	{
		internal Collision(Collider other, ContactPoint contact, Vector3 relativeVelocity)
		{
			collider = other;
			// Each collision carries exactly one contact point in this stub, while Unity can
			// report several contact points for one collision.
			contacts = new ContactPoint[] { contact };
			this.relativeVelocity = relativeVelocity;
		}

		public Collider collider { get; private set; }
		public ContactPoint[] contacts { get; private set; }
		public Vector3 relativeVelocity { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }

		public IEnumerator<ContactPoint> GetEnumerator()
		{
			return ((IEnumerable<ContactPoint>)contacts).GetEnumerator();
		}
	}

	// What OnControllerColliderHit receives.
	public class ControllerColliderHit
	{
		internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 normal, Vector3 moveDirection, float moveLength)
		{
			this.controller = controller;
			this.collider = collider;
			this.point = point;
			this.normal = normal;
			this.moveDirection = moveDirection;
			this.moveLength = moveLength;
		}

		public CharacterController controller { get; private set; }
		public Collider collider { get; private set; }
		public Vector3 point { get; private set; }
		public Vector3 normal { get; private set; }
		public Vector3 moveDirection { get; private set; }
		public float moveLength { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// Contacts closer than Skin count as touching; pushing out leaves a Gap.
		internal const float Skin = 0.01f;
		internal const float Gap = 0.001f;
		// A ray starting this far inside a surface still hits it, at distance 0.
		const float Tolerance = 1e-4f;

		static readonly List<Collider> colliders = new List<Collider>();
		static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static readonly HashSet<long> ignored = new HashSet<long>();
		static HashSet<long> contacts = new HashSet<long>();
		static Dictionary<long, Collider[]> overlaps = new Dictionary<long, Collider[]>();

		internal static void Register(Collider c)
		{
			colliders.Add(c);
		}

		internal static void Register(Rigidbody body)
		{
			bodies.Add(body);
		}

		// ---- Queries ----

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, distance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			if (direction.sqrMagnitude < 1e-12f)
			{
				return false;
			}
			direction = direction.normalized;
			bool found = false;
			foreach (KeyValuePair<Collider, Shape> e in Shapes(layerMask))
			{
				float t;
				Vector3 n;
				if (RayShape(origin, direction, e.Value, out t, out n) && t <= distance)
				{
					distance = t;
					hitInfo = new RaycastHit(origin + direction * t, n, t, e.Key);
					found = true;
				}
			}
			return found;
		}

		public static bool Raycast(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(ray.origin, ray.direction, out hit, distance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Linecast(start, end, out hit, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Sweep(Shape.Capsule(origin, origin, radius), direction, distance, layerMask, out hitInfo);
		}

		public static bool SphereCast(Ray ray, float radius, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return SphereCast(ray.origin, radius, ray.direction, out hit, distance, layerMask);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, distance, layerMask);
		}

		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return CapsuleCast(point1, point2, radius, direction, out hit, distance, layerMask);
		}

		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Sweep(Shape.Capsule(point1, point2, radius), direction, distance, layerMask, out hitInfo);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			return Overlapping(Shape.Capsule(position, position, radius), layerMask, false).ToArray();
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Overlapping(Shape.Capsule(position, position, radius), layerMask, true).Count > 0;
		}

		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Overlapping(Shape.Capsule(start, end, radius), layerMask, true).Count > 0;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (collider1 == null || collider2 == null)
			{
				return;
			}
			if (ignore)
			{
				ignored.Add(Key(collider1, collider2));
			}
			else
			{
				ignored.Remove(Key(collider1, collider2));
			}
		}

		internal static bool Ignored(Collider a, Collider b)
		{
			return ignored.Count > 0 && ignored.Contains(Key(a, b));
		}

		static long Key(Collider a, Collider b)
		{
			int i = a.GetInstanceID(), j = b.GetInstanceID();
			return i < j ? ((long)i << 32) | (uint)j : ((long)j << 32) | (uint)i;
		}

		// Live colliders in the mask with a non-empty shape, each with its world shape.
		internal static IEnumerable<KeyValuePair<Collider, Shape>> Shapes(int mask)
		{
			for (int i = 0; i < colliders.Count; i++)
			{
				Collider c = colliders[i];
				Shape s;
				if (c.Live && ((1 << c.gameObject.layer) & mask) != 0 && c.GetShape(out s))
				{
					yield return new KeyValuePair<Collider, Shape>(c, s);
				}
			}
		}

		static List<Collider> Overlapping(Shape shape, int mask, bool firstOnly)
		{
			List<Collider> found = new List<Collider>();
			Bounds area = shape.bounds;
			foreach (KeyValuePair<Collider, Shape> e in Shapes(mask))
			{
				Vector3 n, p;
				if (area.Intersects(e.Value.bounds) && Separation(shape, e.Value, out n, out p) <= 0f)
				{
					found.Add(e.Key);
					if (firstOnly)
					{
						break;
					}
				}
			}
			return found;
		}

		// Moves a shape along direction: for each collider, a ternary search finds the nearest
		// approach (the gap is convex along the way), then bisection finds the first touch.
		// Colliders already overlapping at the start are left out.
		static bool Sweep(Shape shape, Vector3 direction, float distance, int mask, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			if (direction.sqrMagnitude < 1e-12f)
			{
				return false;
			}
			direction = direction.normalized;
			Bounds own = shape.bounds;
			bool found = false;
			foreach (KeyValuePair<Collider, Shape> e in Shapes(mask))
			{
				Shape other = e.Value;
				Bounds b = other.bounds;
				float t0, t1;
				Vector3 n, p;
				if (!Slab(own.center, direction, b.center, Quaternion.identity, b.extents + own.extents, out t0, out t1, out n) || t1 < 0f || t0 > distance)
				{
					continue;
				}
				t0 = Mathf.Max(t0, 0f);
				t1 = Mathf.Min(t1, distance);
				if (t0 == 0f && Separation(shape, other, out n, out p) <= 0f)
				{
					continue;
				}
				float lo = t0, hi = t1;
				for (int i = 0; i < 40; i++)
				{
					float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
					if (Clearance(shape, other, direction * m1) <= Clearance(shape, other, direction * m2))
					{
						hi = m2;
					}
					else
					{
						lo = m1;
					}
				}
				float touch = (lo + hi) * 0.5f;
				if (Clearance(shape, other, direction * touch) > Tolerance)
				{
					continue;
				}
				lo = t0;
				if (Clearance(shape, other, direction * lo) <= Tolerance)
				{
					touch = lo;
				}
				for (int i = 0; i < 30 && touch > lo; i++)
				{
					float mid = (lo + touch) * 0.5f;
					if (Clearance(shape, other, direction * mid) <= Tolerance)
					{
						touch = mid;
					}
					else
					{
						lo = mid;
					}
				}
				if (touch > distance)
				{
					continue;
				}
				Separation(shape.Moved(direction * touch), other, out n, out p);
				distance = touch;
				hit = new RaycastHit(p, n, touch, e.Key);
				found = true;
			}
			return found;
		}

		static float Clearance(Shape shape, Shape other, Vector3 offset)
		{
			Vector3 n, p;
			return Mathf.Max(Separation(shape.Moved(offset), other, out n, out p), 0f);
		}

		// ---- Geometry ----

		static float At(Vector3 v, int i)
		{
			return i == 0 ? v.x : i == 1 ? v.y : v.z;
		}

		static Vector3 Unit(int i)
		{
			return i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;
		}

		static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float len2 = ab.sqrMagnitude;
			return len2 < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
		}

		// The closest point to p of a shape's core: its segment, or its solid box.
		static Vector3 ClosestOnCore(Shape s, Vector3 p)
		{
			if (!s.box)
			{
				return ClosestOnSegment(p, s.a, s.b);
			}
			Vector3 l = s.inverse * (p - s.a);
			Vector3 e = s.extents;
			return s.a + s.rotation * new Vector3(Mathf.Clamp(l.x, -e.x, e.x), Mathf.Clamp(l.y, -e.y, e.y), Mathf.Clamp(l.z, -e.z, e.z));
		}

		// Where a line o + d t crosses a box (centre, inverse rotation, half-extents): entry and
		// exit times, and the local normal of the entry face.
		static bool Slab(Vector3 o, Vector3 d, Vector3 centre, Quaternion inverse, Vector3 extents, out float t0, out float t1, out Vector3 face)
		{
			Vector3 lo = inverse * (o - centre), ld = inverse * d;
			t0 = float.NegativeInfinity;
			t1 = float.PositiveInfinity;
			face = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float p = At(lo, i), v = At(ld, i), e = At(extents, i);
				if (Mathf.Abs(v) < 1e-9f)
				{
					if (Mathf.Abs(p) > e)
					{
						return false;
					}
					continue;
				}
				float s = Mathf.Sign(v);
				float near = (-s * e - p) / v, far = (s * e - p) / v;
				if (near > t0)
				{
					t0 = near;
					face = Unit(i) * -s;
				}
				t1 = Mathf.Min(t1, far);
			}
			return t0 <= t1;
		}

		// A ray (unit direction) against one shape; a ray starting inside misses it.
		static bool RayShape(Vector3 o, Vector3 d, Shape s, out float t, out Vector3 normal)
		{
			normal = -d;
			if (s.box)
			{
				float t1;
				Vector3 face;
				if (!Slab(o, d, s.a, s.inverse, s.extents, out t, out t1, out face) || t1 < 0f || t < -Tolerance)
				{
					return false;
				}
				t = Mathf.Max(t, 0f);
				if (face.sqrMagnitude > 0f)
				{
					normal = s.rotation * face;
				}
				return true;
			}
			float d0 = (o - ClosestOnSegment(o, s.a, s.b)).magnitude;
			t = float.PositiveInfinity;
			if (d0 < s.radius - Tolerance)
			{
				return false;
			}
			if (d0 <= s.radius)
			{
				t = 0f;
			}
			else
			{
				RaySphere(o, d, s.a, s.radius, ref t);
				RaySphere(o, d, s.b, s.radius, ref t);
				RayCylinder(o, d, s, ref t);
				if (float.IsPositiveInfinity(t))
				{
					return false;
				}
			}
			Vector3 p = o + d * t;
			Vector3 outward = p - ClosestOnSegment(p, s.a, s.b);
			if (outward.sqrMagnitude > 1e-12f)
			{
				normal = outward.normalized;
			}
			return true;
		}

		static void RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, ref float best)
		{
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d), disc = b * b - (m.sqrMagnitude - r * r);
			if (disc >= 0f)
			{
				float t = -b - Mathf.Sqrt(disc);
				if (t >= 0f && t < best)
				{
					best = t;
				}
			}
		}

		// The side of a capsule: the infinite cylinder around its segment, kept between the ends.
		static void RayCylinder(Vector3 o, Vector3 d, Shape s, ref float best)
		{
			Vector3 axis = s.b - s.a;
			float len = axis.magnitude;
			if (len < 1e-6f)
			{
				return;
			}
			axis /= len;
			Vector3 m = o - s.a;
			Vector3 mp = m - axis * Vector3.Dot(m, axis), dp = d - axis * Vector3.Dot(d, axis);
			float a = dp.sqrMagnitude;
			if (a < 1e-12f)
			{
				return;
			}
			float b = Vector3.Dot(mp, dp), disc = b * b - a * (mp.sqrMagnitude - s.radius * s.radius);
			if (disc < 0f)
			{
				return;
			}
			float t = (-b - Mathf.Sqrt(disc)) / a;
			float along = Vector3.Dot(m + d * t, axis);
			if (t >= 0f && along >= 0f && along <= len && t < best)
			{
				best = t;
			}
		}

		// Signed distance between two shapes (negative when they overlap), the normal pointing from
		// other towards shape, and a contact point on other's surface.
		internal static float Separation(Shape shape, Shape other, out Vector3 normal, out Vector3 point)
		{
			if (shape.box && other.box)
			{
				return BoxBox(shape, other, out normal, out point);
			}
			if (shape.box)
			{
				float sep = Separation(other, shape, out normal, out point);
				normal = -normal;
				point -= normal * sep;
				return sep;
			}
			Vector3 c = Vector3.Lerp(shape.a, shape.b, NearestParam(shape, other));
			Vector3 q = ClosestOnCore(other, c);
			Vector3 apart = c - q;
			float dist = apart.magnitude;
			if (dist > 1e-5f)
			{
				normal = apart / dist;
				point = q + normal * other.radius;
				return dist - shape.radius - other.radius;
			}
			if (other.box)
			{
				return SegmentInBox(shape, other, out normal, out point);
			}
			// Crossing segments: push apart across both of them.
			Vector3 between = (shape.a + shape.b - other.a - other.b) * 0.5f;
			normal = Vector3.Cross(shape.b - shape.a, other.b - other.a);
			Vector3 axis = other.b - other.a;
			if (normal.sqrMagnitude < 1e-8f)
			{
				normal = axis.sqrMagnitude < 1e-12f ? between : between - axis * (Vector3.Dot(between, axis) / axis.sqrMagnitude);
			}
			if (normal.sqrMagnitude < 1e-8f)
			{
				normal = Vector3.up;
			}
			normal = normal.normalized;
			if (Vector3.Dot(normal, between) < 0f)
			{
				normal = -normal;
			}
			point = q + normal * other.radius;
			return -(shape.radius + other.radius);
		}

		// The point of a capsule's segment nearest to the other shape's core, as a fraction of the
		// segment: the distance to a convex set is convex along a segment, so a ternary search finds it.
		static float NearestParam(Shape shape, Shape other)
		{
			if ((shape.b - shape.a).sqrMagnitude < 1e-12f)
			{
				return 0f;
			}
			float lo = 0f, hi = 1f;
			for (int i = 0; i < 32; i++)
			{
				float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
				Vector3 p1 = Vector3.Lerp(shape.a, shape.b, m1), p2 = Vector3.Lerp(shape.a, shape.b, m2);
				if ((p1 - ClosestOnCore(other, p1)).sqrMagnitude <= (p2 - ClosestOnCore(other, p2)).sqrMagnitude)
				{
					hi = m2;
				}
				else
				{
					lo = m1;
				}
			}
			return (lo + hi) * 0.5f;
		}

		// A capsule whose segment reaches into a box leaves by the face that needs the shortest push.
		static float SegmentInBox(Shape s, Shape box, out Vector3 normal, out Vector3 point)
		{
			Vector3 la = box.inverse * (s.a - box.a), lb = box.inverse * (s.b - box.a);
			float best = float.PositiveInfinity;
			normal = Vector3.up;
			point = box.a;
			for (int i = 0; i < 3; i++)
			{
				float e = At(box.extents, i);
				for (int side = -1; side <= 1; side += 2)
				{
					float pa = At(la, i) * side, pb = At(lb, i) * side;
					float push = e - Mathf.Min(pa, pb) + s.radius;
					if (push < best)
					{
						best = push;
						normal = box.rotation * Unit(i) * side;
						Vector3 deep = pa <= pb ? s.a : s.b;
						point = ClosestOnCore(box, deep + normal * (e - Mathf.Min(pa, pb)));
					}
				}
			}
			return -best;
		}

		// Two boxes by separating axes: the axis with the largest gap (face axes preferred) gives
		// the normal; the gap is exact when they overlap and a lower bound when apart.
		static float BoxBox(Shape s, Shape o, out Vector3 normal, out Vector3 point)
		{
			Vector3[] axes = new Vector3[15];
			for (int i = 0; i < 3; i++)
			{
				axes[i] = s.Axis(i);
				axes[i + 3] = o.Axis(i);
			}
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					axes[6 + i * 3 + j] = Vector3.Cross(axes[i], axes[3 + j]);
				}
			}
			Vector3 apart = s.a - o.a;
			float best = float.NegativeInfinity, score = float.NegativeInfinity;
			normal = Vector3.up;
			for (int k = 0; k < 15; k++)
			{
				float len = axes[k].magnitude;
				if (len < 1e-3f)
				{
					continue;
				}
				Vector3 axis = axes[k] / len;
				float along = Vector3.Dot(apart, axis);
				float gap = Mathf.Abs(along) - Reach(s, axis) - Reach(o, axis);
				float g = k < 6 ? gap : gap - 1e-3f;
				if (g > score)
				{
					score = g;
					best = gap;
					normal = along < 0f ? -axis : axis;
				}
			}
			point = ClosestOnCore(o, ClosestOnCore(s, o.a));
			return best;
		}

		static float Reach(Shape box, Vector3 axis)
		{
			float r = 0f;
			for (int i = 0; i < 3; i++)
			{
				r += At(box.extents, i) * Mathf.Abs(Vector3.Dot(box.Axis(i), axis));
			}
			return r;
		}

		// ---- The physics step ----

		static bool Dead(Component c)
		{
			return c.destroyed || c.gameObject == null || c.gameObject.destroyed;
		}

		internal static void Reset()
		{
			contacts.Clear();
			overlaps.Clear();
			ignored.Clear();
			gravity = new Vector3(0f, -9.81f, 0f);
			colliders.RemoveAll(Dead);
			bodies.RemoveAll(Dead);
		}

		internal static void Step()
		{
			colliders.RemoveAll(Dead);
			bodies.RemoveAll(Dead);
			// Only position is moved below; a body never turns in this stub, while in Unity
			// contacts and angular velocity can also rotate a rigidbody.
			float dt = Time.deltaTime;
			HashSet<long> touching = new HashSet<long>();
			foreach (Rigidbody body in bodies.ToList())
			{
				if (!body.destroyed && !body.isKinematic && body.gameObject.activeInHierarchy)
				{
					MoveBody(body, dt, touching);
				}
			}
			contacts = touching;
			UpdateTriggers();
		}

		// Velocity under gravity and drag, then the move in sub-steps no longer than the body's
		// smallest half-size, each followed by pushing out of the solid colliders it meets.
		static void MoveBody(Rigidbody body, float dt, HashSet<long> touching)
		{
			if (body.useGravity)
			{
				body.velocity += gravity * dt;
			}
			body.velocity *= 1f / (1f + Mathf.Max(body.drag, 0f) * dt);
			List<Collider> own = new List<Collider>();
			float size = 0.5f;
			foreach (Collider c in body.GetComponentsInChildren<Collider>())
			{
				Shape s;
				if (c.Live && !c.isTrigger && c.attachedRigidbody == body && c.GetShape(out s))
				{
					own.Add(c);
					float half = s.box ? Mathf.Min(s.extents.x, Mathf.Min(s.extents.y, s.extents.z)) : s.radius;
					size = Mathf.Min(size, Mathf.Max(half, 0.05f));
				}
			}
			Vector3 move = body.velocity * dt;
			int steps = Mathf.Clamp(Mathf.CeilToInt(move.magnitude / size), 1, 16);
			for (int i = 0; i < steps; i++)
			{
				body.transform.position += move / steps;
				if (body.detectCollisions)
				{
					CollideBody(body, own, touching);
				}
			}
		}

		static void CollideBody(Rigidbody body, List<Collider> own, HashSet<long> touching)
		{
			foreach (Collider mine in own)
			{
				Shape self;
				if (mine.destroyed || !mine.GetShape(out self))
				{
					continue;
				}
				foreach (KeyValuePair<Collider, Shape> e in Shapes(AllLayers))
				{
					Collider other = e.Key;
					if (other.isTrigger || !self.bounds.Intersects(e.Value.bounds) || Ignored(mine, other) || other.attachedRigidbody == body)
					{
						continue;
					}
					Vector3 n, p;
					float sep = Separation(self, e.Value, out n, out p);
					if (sep >= Skin)
					{
						continue;
					}
					if (sep < 0f)
					{
						// Only this body is pushed out of the overlap; the other collider's
						// rigidbody, if any, is neither moved nor given any velocity, while in
						// Unity a dynamic body that is hit gets pushed too.
						body.transform.position += n * -sep;
						self = self.Moved(n * -sep);
					}
					Rigidbody otherBody = other.attachedRigidbody;
					Vector3 relative = body.velocity - (otherBody != null ? otherBody.velocity : Vector3.zero);
					// Only the part of the velocity that points into the surface is removed, so a
					// body neither bounces nor loses speed along the surface; Unity's default
					// physic material also applies friction.
					float into = Vector3.Dot(body.velocity, n);
					if (into < 0f)
					{
						body.velocity -= n * into;
					}
					long key = Key(mine, other);
					// Only OnCollisionEnter is sent, once when a pair starts touching after not
					// touching in the previous step; Unity also sends OnCollisionStay while the
					// pair keeps touching and OnCollisionExit when it separates, and this stub
					// sends neither.
					if (touching.Add(key) && !contacts.Contains(key))
					{
						SendCollision(mine, other, p, n, relative);
						SendCollision(other, mine, p, -n, -relative);
					}
				}
			}
		}

		static void SendCollision(Collider self, Collider other, Vector3 point, Vector3 normal, Vector3 relative)
		{
			Rigidbody body = self.attachedRigidbody;
			GameObject target = body != null ? body.gameObject : self.gameObject;
			if (!target.destroyed)
			{
				target.SendMessage("OnCollisionEnter", new Collision(other, new ContactPoint(point, normal, self, other), relative), SendMessageOptions.DontRequireReceiver);
			}
		}

		// A trigger overlapping a collider of a body (an object or ancestor with a Rigidbody or a
		// CharacterController): Enter when it starts, Stay while it lasts, Exit when it ends. A pair
		// whose side was destroyed or switched off is dropped without a message, as Unity 4 did.
		static void UpdateTriggers()
		{
			List<KeyValuePair<Collider, Shape>> live = Shapes(AllLayers).ToList();
			List<KeyValuePair<Collider, Shape>> triggers = live.Where(e => e.Key.isTrigger).ToList();
			HashSet<Transform> holders = new HashSet<Transform>(bodies.Where(b => !b.destroyed).Select(b => b.transform));
			holders.UnionWith(colliders.OfType<CharacterController>().Where(c => !c.destroyed).Select(c => c.transform));
			List<KeyValuePair<Collider, Shape>> solids = triggers.Count == 0 ? triggers : live.Where(e => IsBody(e.Key, holders)).ToList();
			Dictionary<long, Collider[]> now = new Dictionary<long, Collider[]>();
			foreach (KeyValuePair<Collider, Shape> t in triggers)
			{
				foreach (KeyValuePair<Collider, Shape> b in solids)
				{
					if (t.Key == b.Key || !t.Value.bounds.Intersects(b.Value.bounds) || Ignored(t.Key, b.Key))
					{
						continue;
					}
					long key = Key(t.Key, b.Key);
					Vector3 n, p;
					if (!now.ContainsKey(key) && Separation(b.Value, t.Value, out n, out p) < 0f)
					{
						now[key] = new Collider[] { t.Key, b.Key };
					}
				}
			}
			foreach (KeyValuePair<long, Collider[]> pair in overlaps)
			{
				Collider a = pair.Value[0], b = pair.Value[1];
				if (!now.ContainsKey(pair.Key) && a.Live && b.Live)
				{
					SendTrigger(a, "OnTriggerExit", b);
					SendTrigger(b, "OnTriggerExit", a);
				}
			}
			Dictionary<long, Collider[]> before = overlaps;
			overlaps = now;
			foreach (KeyValuePair<long, Collider[]> pair in now)
			{
				string message = before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter";
				SendTrigger(pair.Value[0], message, pair.Value[1]);
				SendTrigger(pair.Value[1], message, pair.Value[0]);
			}
		}

		static bool IsBody(Collider c, HashSet<Transform> holders)
		{
			for (Transform t = c.transform; t != null; t = t.parent)
			{
				if (holders.Contains(t))
				{
					return true;
				}
			}
			return false;
		}

		static void SendTrigger(Collider to, string message, Collider other)
		{
			if (!to.destroyed && !to.gameObject.destroyed)
			{
				to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
