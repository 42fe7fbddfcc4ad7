// Stand-in for Unity's RectTransform (UnityEngine): UI rectangle from parent rect, anchors, pivot, sizeDelta.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public RectTransform() { }

        Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentRect.size;
                Vector2 size = new Vector2(ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // Position (in the parent's local space) the anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = new Vector2(m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x, m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y);
                return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector2 r = AnchorReference; return new Vector2(m_LocalPosition.x - r.x, m_LocalPosition.y - r.y); }
            set { Vector2 r = AnchorReference; m_LocalPosition = new Vector3(r.x + value.x, r.y + value.y, m_LocalPosition.z); }
        }

        public Vector2 pivot { get => m_Pivot; set => Change(() => m_Pivot = value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => Change(() => m_SizeDelta = value); }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 d = value - offsetMin, ap = anchoredPosition;
                Change(() => m_SizeDelta -= d);
                anchoredPosition = ap + Vector2.Scale(d, Vector2.one - m_Pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 d = value - offsetMax, ap = anchoredPosition;
                Change(() => m_SizeDelta += d);
                anchoredPosition = ap + Vector2.Scale(d, m_Pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = m_SizeDelta;
            sd[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        // Applies a change keeping anchoredPosition, then tells components when the rect size changed.
        void Change(Action apply)
        {
            Vector2 ap = anchoredPosition, oldSize = rect.size;
            apply();
            anchoredPosition = ap;
            if (rect.size != oldSize) DimensionsChanged(this);
        }

        static readonly Dictionary<Type, MethodInfo> s_Handlers = new Dictionary<Type, MethodInfo>();
        static void DimensionsChanged(RectTransform rt)
        {
            GameObject go = rt.gameObject;
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                MethodInfo m = Handler(c.GetType());
                if (m != null) m.Invoke(c, null);
            }
            foreach (Transform t in rt.m_Children.ToArray())
                if (t is RectTransform child && (child.m_AnchorMin.x != child.m_AnchorMax.x || child.m_AnchorMin.y != child.m_AnchorMax.y))
                    DimensionsChanged(child);
        }
        static MethodInfo Handler(Type type)
        {
            if (s_Handlers.TryGetValue(type, out MethodInfo found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod("OnRectTransformDimensionsChange", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_Handlers[type] = m;
            return m;
        }
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPositionZ = 8, Rotation = 16,
        ScaleX = 32, ScaleY = 64, ScaleZ = 128, AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024, AnchorMaxY = 2048,
        SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768,
        AnchoredPosition = AnchoredPositionX | AnchoredPositionY, AnchoredPosition3D = AnchoredPosition | AnchoredPositionZ,
        Scale = ScaleX | ScaleY | ScaleZ, AnchorMin = AnchorMinX | AnchorMinY, AnchorMax = AnchorMaxX | AnchorMaxY,
        Anchors = AnchorMin | AnchorMax, SizeDelta = SizeDeltaX | SizeDeltaY, Pivot = PivotX | PivotY
    }

    // Editor-only bookkeeping in Unity; at runtime it only records nothing.
    public partial struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }
}
