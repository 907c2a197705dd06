// Stand-in for UnityEngine.Rect: an axis-aligned rectangle value.
namespace UnityEngine
{
	public struct Rect
	{
		private float m_x;
		private float m_y;
		private float m_width;
		private float m_height;

		public Rect(float left, float top, float width, float height)
		{
			m_x = left;
			m_y = top;
			m_width = width;
			m_height = height;
		}

		public Rect(Rect source) : this(source.m_x, source.m_y, source.m_width, source.m_height)
		{
		}

		public static Rect MinMaxRect(float left, float top, float right, float bottom)
		{
			return new Rect(left, top, right - left, bottom - top);
		}

		public float width { get { return m_width; } }
		public float height { get { return m_height; } set { m_height = value; } }

		// Setting one edge keeps the opposite edge where it is.
		public float xMin { get { return m_x; } set { m_width += m_x - value; m_x = value; } }
		public float yMin { get { return m_y; } set { m_height += m_y - value; m_y = value; } }
		public float xMax { get { return m_x + m_width; } set { m_width = value - m_x; } }
		public float yMax { get { return m_y + m_height; } set { m_height = value - m_y; } }

		public Vector2 center
		{
			get { return new Vector2(m_x + m_width * 0.5f, m_y + m_height * 0.5f); }
			set
			{
				m_x = value.x - m_width * 0.5f;
				m_y = value.y - m_height * 0.5f;
			}
		}

		// Inclusive of the min edges, exclusive of the max edges.
		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_width, m_height);
		}
	}
}
