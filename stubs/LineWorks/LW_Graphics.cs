// Stand-in for the LineWorks vector library (namespace LineWorks) around src/LineWorks/LW_Buffer3D.cs: graphics (groups, shapes with points), styles, collider style, canvas.
using System.Collections.Generic;
using UnityEngine;

namespace LineWorks
{
    public enum ColliderType { Polygon, Edge }

    internal static class LW_Ids
    {
        private static int s_Next;
        public static int Next() { return ++s_Next; }
    }

    public abstract class LW_Graphic
    {
        public int id = LW_Ids.Next();
        public bool isOrphaned { get; set; }
        public bool isDirty { get; set; } = true;
    }

    public class LW_Group : LW_Graphic
    {
        private readonly List<LW_Graphic> _children = new List<LW_Graphic>();
        public int Count { get { return _children.Count; } }
        public LW_Graphic this[int index] { get { return _children[index]; } }
        public void Add(LW_Graphic graphic) { _children.Add(graphic); isDirty = true; }
    }

    public class LW_Shape : LW_Graphic
    {
        public List<Vector3> points = new List<Vector3>();
        public bool isClosed;
        public LW_Shape() { }
        public LW_Shape(IEnumerable<Vector3> pts, bool closed) { points.AddRange(pts); isClosed = closed; }
    }

    public class LW_Style
    {
        public int id = LW_Ids.Next();
        public bool isOrphaned { get; set; }
        public bool isGeometryDirty { get; set; } = true;
        public int presizeVBO = 0;
    }

    public class LW_Collider : LW_Style
    {
        public ColliderType colliderType = ColliderType.Polygon;
    }

    public class LW_Canvas
    {
        public int id = LW_Ids.Next();
    }
}
