// Stand-in for LineWorks' LW_ContourBuffer, LW_BufferPool and LW_ListPool: a shape's contour (its points in order) with length and bounds, the buffer pool (one buffer per graphic/style/canvas) and the list pool.
using System.Collections.Generic;
using UnityEngine;

namespace LineWorks
{
    public class LW_ContourBuffer : LW_Buffer
    {
        private readonly List<Vector3> m_Points = new List<Vector3>();
        private float m_TotalLength;
        private bool m_IsClosed;

        public List<Vector3> points { get { return m_Points; } }
        public float totalLength { get { return m_TotalLength; } }

        public override void Clear()
        {
            base.Clear();
            m_Points.Clear();
            m_TotalLength = 0f;
            m_IsClosed = false;
        }

        public override void Dispose()
        {
            base.Dispose();
            m_Points.Clear();
            m_TotalLength = 0f;
        }

        public override void Rebuild(LW_Graphic graphic, LW_Style style, LW_Canvas canvas, bool forceRebuild)
        {
            base.Rebuild(graphic, style, canvas, forceRebuild);
            LW_Shape shape = graphic as LW_Shape;
            if (shape == null || shape.points == null || shape.points.Count == 0) return;

            m_Points.AddRange(shape.points);
            m_IsClosed = shape.isClosed;
            Bounds b = new Bounds(m_Points[0], Vector3.zero);
            for (int i = 1; i < m_Points.Count; i++)
            {
                b.Encapsulate(m_Points[i]);
                m_TotalLength += Vector3.Distance(m_Points[i - 1], m_Points[i]);
            }
            if (m_IsClosed && m_Points.Count > 2) m_TotalLength += Vector3.Distance(m_Points[m_Points.Count - 1], m_Points[0]);
            m_Bounds = b;
            m_IsEmpty = false;
        }
    }

    public static class LW_BufferPool<T> where T : LW_Buffer, new()
    {
        private static readonly Dictionary<(LW_Graphic, LW_Style, LW_Canvas), T> s_Buffers = new Dictionary<(LW_Graphic, LW_Style, LW_Canvas), T>();

        public static T Get(LW_Graphic graphic, LW_Style style, LW_Canvas canvas)
        {
            var key = (graphic, style, canvas);
            T buffer;
            if (!s_Buffers.TryGetValue(key, out buffer)) s_Buffers[key] = buffer = new T();
            return buffer;
        }
    }

    public static class LW_ListPool<T>
    {
        public static List<T> Get() { return new List<T>(); }
    }
}
