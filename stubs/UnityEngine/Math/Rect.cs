// Stand-in for Unity's Rect (UnityEngine): 2D rectangle (x, y = min corner).
using System;
using System.Globalization;

namespace UnityEngine
{
    public partial struct Rect : IEquatable<Rect>
    {
        float m_X, m_Y, m_Width, m_Height;

        public Rect(float x, float y, float width, float height) { m_X = x; m_Y = y; m_Width = width; m_Height = height; }

        public float x { get => m_X; set => m_X = value; }
        public float y { get => m_Y; set => m_Y = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
        public Vector2 center
        {
            get => new Vector2(m_X + m_Width / 2f, m_Y + m_Height / 2f);
            set { m_X = value.x - m_Width / 2f; m_Y = value.y - m_Height / 2f; }
        }
        /// <summary>
        /// With a negative width this gives x + width and xMax gives x, unlike Unity, where xMin is
        /// x and xMax is x + width: width -10 at x 5 gives xMin -5 here but 5 in Unity.
        /// </summary>
        public float xMin { get => Math.Min(m_X, m_X + m_Width); set { float xm = xMax; m_X = value; m_Width = xm - m_X; } }
        public float yMin { get => Math.Min(m_Y, m_Y + m_Height); set { float ym = yMax; m_Y = value; m_Height = ym - m_Y; } }
        public float xMax { get => Math.Max(m_X, m_X + m_Width); set => m_Width = value - m_X; }
        public float yMax { get => Math.Max(m_Y, m_Y + m_Height); set => m_Height = value - m_Y; }

        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;

        public bool Equals(Rect o) => m_X.Equals(o.m_X) && m_Y.Equals(o.m_Y) && m_Width.Equals(o.m_Width) && m_Height.Equals(o.m_Height);
        public override bool Equals(object o) => o is Rect r && Equals(r);
        public override int GetHashCode() => m_X.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_Y.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_X, m_Y, m_Width, m_Height);
    }
}
