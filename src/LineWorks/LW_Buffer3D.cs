using System;
using System.Collections.Generic;
using UnityEngine;

namespace LineWorks
{
    public abstract class LW_Buffer : IDisposable
    {
        protected LW_Style m_Style = null;
        protected LW_Graphic m_Graphic = null;
        protected LW_Canvas m_Canvas = null;
        protected Material m_Material = null;

        protected int m_Id = -1;
        protected bool m_IsEmpty = true;
        protected Bounds m_Bounds = new Bounds();

        public LW_Buffer()
        {
            // ctor
        }
        public bool isValid
        {
            // Valid only while all three references are set and neither the style nor the graphic
            // is orphaned.
            get { return style != null && graphic != null && canvas != null && !style.isOrphaned && !graphic.isOrphaned; }
        }
        public int id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }
        public bool isEmpty
        {
            // Reports empty whenever the buffer is invalid, whatever the stored flag says.
            get { return m_IsEmpty || !isValid; }
            set { m_IsEmpty = value; }
        }
        public LW_Style style
        {
            get { return m_Style; }
            set { m_Style = value; }
        }
        public LW_Graphic graphic
        {
            get { return m_Graphic; }
            set { m_Graphic = value; }
        }
        public LW_Canvas canvas
        {
            get { return m_Canvas; }
            set { m_Canvas = value; }
        }
        public Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }
        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }
        /// <summary>
        /// Clear creates Destroyable Objects (Color32, Materials, Textures) to prepare for garbage collection.
        /// Clear should not remove any LW_Buffer objects. 
        /// LW_Buffers should only be removed when we decide it is no longer useful (e.g. based on LW_BufferPool statistics or implementor request). 
        /// </summary>
        public virtual void Clear()
        {
            m_Id = -1;
            m_IsEmpty = true;

            m_Style = null;
            m_Graphic = null;
            m_Canvas = null;
            m_Material = null;

            m_Bounds = new Bounds();
        }
        /// <summary>
        /// Dispose creates Destroyable Objects (Color32, Materials, Textures, etc) to prepare for garbage collection.
        /// Dispose should not remove any LW_Buffer objects. 
        /// LW_Buffers should only be removed when we decide it is no longer useful (e.g. based on LW_BufferPool statistics or implementor request). 
        /// </summary>
        public virtual void Dispose()
        {
            m_Id = -1;
            m_IsEmpty = true;

            m_Style = null;
            m_Graphic = null;
            m_Canvas = null;
            m_Material = null;

            m_Bounds = new Bounds();
        }

        public virtual void Rebuild(LW_Graphic graphic, LW_Style style, LW_Canvas canvas, bool forceRebuild)
        {
            // Clear is virtual, so the overrides run here too: the contour list, the cached counts
            // and, for colliders, the path list are emptied before anything is rebuilt.
            Clear();

            this.graphic = graphic;
            this.style = style;
            this.canvas = canvas;

            id = LW_Buffer.GetCacheKey(graphic.id, style.id, canvas.id);
        }

        public virtual void Presize(int capacity)
        {
            // default behaviour is to do nothing
        }

        /// <summary>
        /// The key is 961 + 31*obj1 + obj2. For example, (1,2) gives 994 and (2,1) gives 1024.
        /// </summary>
        public static int GetCacheKey(int obj1, int obj2)
        {
            int key = 1;
            int multiplier = 31;

            key = multiplier * key + obj1;
            key = multiplier * key + obj2;

            return key;
        }
        /// <summary>
        /// Folds the ids in order with multiplier 31, so the key is 29791 + 961*obj1 + 31*obj2 +
        /// obj3, wrapping on overflow. For example, (1,2,3) gives 30817. Order matters, and
        /// different triples can collide.
        /// </summary>
        public static int GetCacheKey(int obj1, int obj2, int obj3)
        {
            int key = 1;
            int multiplier = 31;

            key = multiplier * key + obj1;
            key = multiplier * key + obj2;
            key = multiplier * key + obj3;

            return key;
        }

        protected static Vector2 CalcPerpendicular(Vector2 v0)
        {
            // Rotates 90 degrees clockwise in the XY plane. For example, (1,0) becomes (0,-1).
            return new Vector2(v0.y, -v0.x);
        }
        protected static Vector3 CalcPerpendicular(Vector3 v0)
        {
            // z is carried through unchanged. For example, (1,0,5) becomes (0,-1,5).
            return new Vector3(v0.y, -v0.x, v0.z);
        }
    }

    /// <summary>
    /// LW_GraphicBuffer represents LW_Group[] and LW_Shape[] as a list of LW_ContourBuffer[].
    /// </summary>
    public abstract class LW_GraphicBuffer : LW_Buffer
    {
        protected Matrix4x4 m_Matrix = Matrix4x4.identity;
        
        protected List<LW_ContourBuffer> m_ContourBufferList = LW_ListPool<LW_ContourBuffer>.Get();

        protected int m_PointCount = 0;
        protected int m_ContourCount = 0;
        protected float m_TotalLength = 0.0f;

        public LW_GraphicBuffer()
        {
            // ctor
        }
        public Matrix4x4 matrix
        {
            get { return m_Matrix; }
            set { m_Matrix = value; }
        }
        public int pointCount
        {
            get
            {
                // Zero means "not yet counted", so a buffer whose contours all skip gets recounted
                // on every read. Clear and Dispose reset the cache.
                if (m_PointCount == 0)
                {
                    for (int i = 0; i < m_ContourBufferList.Count; ++i)
                    {
                        LW_ContourBuffer buffer = m_ContourBufferList[i];
                        if (!buffer.isValid || buffer.points.Count < 2)
                            continue;

                        m_PointCount += buffer.points.Count;
                    }
                }
                return m_PointCount;
            }
        }
        public int contourCount
        {
            get
            {
                // An empty contour list leaves the cache at zero and is re-read every time.
                if (m_ContourCount == 0)
                    m_ContourCount = m_ContourBufferList.Count;
                return m_ContourCount;
            }
        }
        public float totalLength
        {
            get
            {
                // Zero is the "not computed" sentinel here too, so a total length of exactly zero
                // is summed again on each read.
                if(m_TotalLength == 0.0f)
                {
                    for (int i = 0; i < m_ContourBufferList.Count; ++i)
                    {
                        LW_ContourBuffer buffer = m_ContourBufferList[i];
                        if (!buffer.isValid || buffer.points.Count < 2)
                            continue;

                        m_TotalLength += buffer.totalLength;
                    }
                }
                
                return m_TotalLength;
            }
        }

        /// <summary>
        /// Clear creates Destroyable Objects (Color32, Materials, Textures) to prepare for garbage collection.
        /// Clear should not remove any LW_Buffer objects. 
        /// LW_Buffers should only be removed when we decide it is no longer useful (e.g. based on LW_BufferPool statistics or implementor request). 
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            // refresh matrix
            m_Matrix = Matrix4x4.identity;
            // Clear LW_ContourBuffer objects - sets references to null
            m_TotalLength = 0.0f;
            m_PointCount = 0;
            m_ContourCount = 0;

            if (m_ContourBufferList != null)
                m_ContourBufferList.Clear();
        }
        /// <summary>
        /// Dispose creates Destroyable Objects (Color32, Materials, Textures, etc) to prepare for garbage collection.
        /// Dispose should not remove any LW_Buffer objects. 
        /// LW_Buffers should only be removed when we decide it is no longer useful (e.g. based on LW_BufferPool statistics or implementor request). 
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // refresh matrix
            m_Matrix = Matrix4x4.identity;
            // Dispose LW_ContourBuffer objects and clear the list
            m_TotalLength = 0.0f;
            m_PointCount = 0;
            m_ContourCount = 0;

            if(m_ContourBufferList != null)
            {
                // Unlike Clear, Dispose also disposes every contour buffer it holds, rather than
                // just dropping the references.
                for(int i = 0; i < m_ContourBufferList.Count; ++i)
                {
                    if(m_ContourBufferList[i] != null)
                        m_ContourBufferList[i].Dispose();
                }
                
                m_ContourBufferList.Clear();
            }
        }

        public override void Rebuild(LW_Graphic graphic, LW_Style style, LW_Canvas canvas, bool forceRebuild)
        {
            base.Rebuild(graphic, style, canvas, forceRebuild);

            if (forceRebuild || this.graphic != graphic || this.style != style || graphic.isDirty || style.isGeometryDirty || m_ContourBufferList.Count == 0)
            {
                m_ContourBufferList.Clear();
                RebuildContours(graphic, style, canvas, forceRebuild);

                // With no contours, the bounds stay at the default that Clear set, and Presize is
                // not called.
                if (m_ContourBufferList.Count == 0)
                    return;

                int pointCount = 0;
                for (int i = 0; i < m_ContourBufferList.Count; ++i)
                {
                    LW_ContourBuffer buffer = m_ContourBufferList[i];
                    if (!buffer.isValid || buffer.points.Count < 2)
                        continue;

                    // Each kept contour reserves at least style.presizeVBO points. For example,
                    // contours of 3 and 10 points with presizeVBO 8 reserve 8 + 10 = 18.
                    pointCount += Mathf.Max(buffer.points.Count, style.presizeVBO);
                }

                // Pre-size the vbo --- delegated to the renderer
                Presize(pointCount);
                        
                // The first contour's bounds replace the default rather than being encapsulated
                // into it, so the zero-size box at the origin does not stretch the result toward
                // (0,0,0).
                bool boundsInit = true;
                for (int i = 0; i < m_ContourBufferList.Count; ++i)
                {
                    LW_ContourBuffer buffer = m_ContourBufferList[i];
                    if (buffer.isValid && buffer.points.Count < 2)
                        continue;

                    if (boundsInit)
                    {
                        m_Bounds = buffer.bounds;
                        boundsInit = false;
                    }
                    else
                    {
                        m_Bounds.Encapsulate(buffer.bounds);
                    }
                }
            }
        }

        protected virtual void RebuildContours(LW_Graphic graphic, LW_Style style, LW_Canvas canvas, bool forceRebuild)
        {
            // Nested groups are walked recursively, all with the same style and canvas. Children
            // that are neither a group nor a shape are ignored.
            if (graphic is LW_Group)
            {
                LW_Group group = graphic as LW_Group;
                for (int j = 0; j < group.Count; ++j)
                {
                    if (group[j] is LW_Group)
                    {
                        RebuildContours(group[j], style, canvas, forceRebuild);
                    }
                    else if (group[j] is LW_Shape)
                    {
                        LW_Shape shape = group[j] as LW_Shape;

                        LW_ContourBuffer buffer = LW_BufferPool<LW_ContourBuffer>.Get(shape, style, canvas);
                        buffer.Rebuild(shape, style, canvas, forceRebuild);

                        // Empty contour buffers are never stored, so the list holds only buffers
                        // that had content after their own rebuild.
                        if(!buffer.isEmpty)
                            m_ContourBufferList.Add(buffer);
                    }
                }
            }
            else if (graphic is LW_Shape)
            {
                LW_Shape shape = graphic as LW_Shape;

                LW_ContourBuffer buffer = LW_BufferPool<LW_ContourBuffer>.Get(shape, style, canvas);
                buffer.Rebuild(shape, style, canvas, forceRebuild);

                if (!buffer.isEmpty)
                    m_ContourBufferList.Add(buffer);
            }
        }
    }

    public class LW_ColliderBuffer : LW_GraphicBuffer
    {
        protected List<Vector2[]> m_Paths = LW_ListPool<Vector2[]>.Get();
        protected ColliderType m_ColliderType;

        public LW_ColliderBuffer()
        {
            // ctor
        }
        public List<Vector2[]> paths
        {
            get { return m_Paths; }
            set { m_Paths = value; }
        }
        public ColliderType colliderType
        {
            get { return m_ColliderType; }
            set { m_ColliderType = value; }
        }
        /// <summary>
        /// Clear creates Destroyable Objects (Color32, Materials, Textures) to prepare for garbage collection.
        /// Clear should not remove any LW_Buffer objects. 
        /// LW_Buffers should only be removed when we decide it is no longer useful (e.g. based on LW_BufferPool statistics or implementor request). 
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            
            if (m_Paths != null)
                m_Paths.Clear();
        }
        /// <summary>
        /// Dispose creates Destroyable Objects (Color32, Materials, Textures, etc) to prepare for garbage collection.
        /// Dispose should not remove any LW_Buffer objects. 
        /// LW_Buffers should only be removed when we decide it is no longer useful (e.g. based on LW_BufferPool statistics or implementor request). 
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            for (int i=0; i<m_Paths.Count; ++i)
                m_Paths[i] = null;

            if (m_Paths != null)
                m_Paths.Clear();
        }

        public override void Rebuild(LW_Graphic graphic, LW_Style style, LW_Canvas canvas, bool forceRebuild)
        {
            base.Rebuild(graphic, style, canvas, forceRebuild);

            // No contours means no paths. The path list was already emptied by Clear during the
            // base rebuild.
            if (m_ContourBufferList.Count == 0)
                return;

            // Only LW_Collider styles produce paths. Any other style leaves the list empty.
            if(style is LW_Collider)
            {
                if(m_Paths.Capacity < style.presizeVBO)
                    m_Paths.Capacity = style.presizeVBO;

                LW_Collider colliderStyle = style as LW_Collider;
                RebuildStaticCollider(colliderStyle, forceRebuild); // store in LineWorks format
            }
        }

        private void AddPoints(Vector2[] points)
        {
            m_Paths.Add(points);
            // isEmpty turns false only when at least one path is added, so a collider with no
            // contour of two or more points stays empty.
            m_IsEmpty = false;
        }

        /// <summary>
        /// GetPoints returns world points based on matrix
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public Vector2[] GetPoints(Matrix4x4 matrix)
        {
            Vector2[] path = new Vector2[0];

            if (m_Paths.Count > 0)
            {
                // slower solution that calculates total points in all paths
                int totalPoints = 0;
                for (int i = 0; i < m_Paths.Count; i++)
                {
                    if (m_Paths[i] != null)
                        totalPoints += m_Paths[i].Length;
                }

                // All paths are joined end to end into one array, and the path boundaries are
                // lost. For example, paths of 4 and 5 points give 9 points.
                path = new Vector2[totalPoints];
                int k = 0;

                for (int i = 0; i < m_Paths.Count; i++)
                {
                    if (m_Paths[i] != null)
                    {
                        for (int j = 0; j < m_Paths[i].Length; j++)
                        {
                            // The Vector2 is widened with z = 0, and the z of the result is
                            // dropped again, so the matrix's z terms have no effect on the output.
                            path[k] = matrix.MultiplyPoint3x4(m_Paths[i][j]);
                            ++k;
                        }
                    }
                }
            }
            return path;
        }
        /// <summary>
        /// GetPath returns world points based on matrix
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public Vector2[] GetPath(int index, Matrix4x4 matrix)
        {
            Vector2[] path = new Vector2[0];

            // index must not be negative. An index at or past Count, or a null entry, yields an
            // empty array.
            if (m_Paths.Count > index && m_Paths[index] != null)
            {
                path = new Vector2[m_Paths[index].Length];

                for (int j = 0; j < m_Paths[index].Length; j++)
                {
                    path[j] = matrix.MultiplyPoint3x4(m_Paths[index][j]);
                }
            }

            return path;
        }

        private void RebuildStaticCollider(LW_Collider style, bool forceRebuild)
        {
            if (m_Paths.Capacity < m_ContourBufferList.Count)
                m_Paths.Capacity = m_ContourBufferList.Count;

            colliderType = style.colliderType;

            int index = 0;
            for (int i = 0; i < m_ContourBufferList.Count; i++)
            {
                LW_ContourBuffer buffer = m_ContourBufferList[i];
                if (!buffer.isValid || buffer.points.Count < 2)
                    continue;

                // index counts only contours that produced a path, so path i need not belong to
                // contour i once short or invalid contours are skipped.
                Vector2[] points = index < m_Paths.Count ? m_Paths[index] : new Vector2[buffer.points.Count];
                if (points.Length != buffer.points.Count)
                    points = new Vector2[buffer.points.Count];

                for (int j = 0; j < points.Length; j++)
                {
                    // trim the z part to create a flat vector2 array
                    points[j] = new Vector2(buffer.points[j].x, buffer.points[j].y);
                }

                AddPoints(points);

                ++index;
            }

            // Removes entries past the last path written in this pass, so no path from a previous
            // build survives.
            if(m_Paths.Count > index)
                m_Paths.RemoveRange(index, m_Paths.Count - index);
        }
    }
}
