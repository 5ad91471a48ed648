// Engine stand-in: Unity's rays, bounding boxes and layer masks, written from the game's calls.
using System;

namespace UnityEngine
{
	// A half-line from origin along a unit-length direction.
	[Serializable]
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin
		{
			get => m_Origin;
			set => m_Origin = value;
		}

		public Vector3 direction
		{
			get => m_Direction;
			set => m_Direction = value.normalized;
		}

		public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;

		public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
	}

	// An axis-aligned box, kept as its centre and half-size (extents).
	[Serializable]
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center
		{
			get => m_Center;
			set => m_Center = value;
		}

		public Vector3 extents
		{
			get => m_Extents;
			set => m_Extents = value;
		}

		public Vector3 size
		{
			get => m_Extents * 2f;
			set => m_Extents = value * 0.5f;
		}

		public Vector3 min
		{
			get => m_Center - m_Extents;
			set => SetMinMax(value, max);
		}

		public Vector3 max
		{
			get => m_Center + m_Extents;
			set => SetMinMax(min, value);
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		// Points on the faces are inside.
		public bool Contains(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			SetMinMax(Vector3.Min(min, bounds.min), Vector3.Max(max, bounds.max));
		}

		// Boxes that only touch count as intersecting.
		public bool Intersects(Bounds bounds)
		{
			Vector3 lo = min, hi = max, otherLo = bounds.min, otherHi = bounds.max;
			return lo.x <= otherHi.x && hi.x >= otherLo.x && lo.y <= otherHi.y && hi.y >= otherLo.y && lo.z <= otherHi.z && hi.z >= otherLo.z;
		}

		public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
	}

	// A set of layers as a bit field: bit n set means layer n is in the set.
	[Serializable]
	public struct LayerMask
	{
		int m_Mask;

		public int value
		{
			get => m_Mask;
			set => m_Mask = value;
		}

		public static implicit operator int(LayerMask mask) => mask.m_Mask;

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}
	}
}
