// Engine stand-in: Unity's screen rectangles, written from the game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	// A rectangle from (x, y) with the given width and height; on screen, y grows downwards.
	[Serializable]
	public struct Rect
	{
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float x, float y, float width, float height)
		{
			m_XMin = x;
			m_YMin = y;
			m_Width = width;
			m_Height = height;
		}

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

		public float x
		{
			get => m_XMin;
			set => m_XMin = value;
		}

		public float y
		{
			get => m_YMin;
			set => m_YMin = value;
		}

		public float width
		{
			get => m_Width;
			set => m_Width = value;
		}

		public float height
		{
			get => m_Height;
			set => m_Height = value;
		}

		// Moving one edge keeps the opposite edge where it is.
		public float xMin
		{
			get => m_XMin;
			set
			{
				float oldMax = xMax;
				m_XMin = value;
				m_Width = oldMax - m_XMin;
			}
		}

		public float yMin
		{
			get => m_YMin;
			set
			{
				float oldMax = yMax;
				m_YMin = value;
				m_Height = oldMax - m_YMin;
			}
		}

		public float xMax
		{
			get => m_XMin + m_Width;
			set => m_Width = value - m_XMin;
		}

		public float yMax
		{
			get => m_YMin + m_Height;
			set => m_Height = value - m_YMin;
		}

		// Moving the centre keeps the size.
		public Vector2 center
		{
			get => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f);
			set
			{
				m_XMin = value.x - m_Width / 2f;
				m_YMin = value.y - m_Height / 2f;
			}
		}

		// The left and top edges are inside, the right and bottom ones are not.
		public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

		// Only x and y of the point count.
		public bool Contains(Vector3 point) => Contains(new Vector2(point.x, point.y));

		public static bool operator ==(Rect a, Rect b) => a.m_XMin == b.m_XMin && a.m_YMin == b.m_YMin && a.m_Width == b.m_Width && a.m_Height == b.m_Height;
		public static bool operator !=(Rect a, Rect b) => !(a == b);

		public override bool Equals(object other) => other is Rect r && this == r;
		public override int GetHashCode() => HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);
		public override string ToString() =>
			"(x:" + m_XMin.ToString("F2", CultureInfo.InvariantCulture) + ", y:" + m_YMin.ToString("F2", CultureInfo.InvariantCulture)
			+ ", width:" + m_Width.ToString("F2", CultureInfo.InvariantCulture) + ", height:" + m_Height.ToString("F2", CultureInfo.InvariantCulture) + ")";
	}
}
