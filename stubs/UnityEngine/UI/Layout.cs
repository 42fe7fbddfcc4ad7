// Stand-in for Unity's layout pieces (UnityEngine.UI): LayoutElement, ILayout* interfaces, LayoutUtility, LayoutRebuilder.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    public partial class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1;
        [SerializeField] int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { if (Set(ref m_IgnoreLayout, value)) SetDirty(); } }
        public virtual float minWidth { get { return m_MinWidth; } set { if (Set(ref m_MinWidth, value)) SetDirty(); } }
        public virtual float minHeight { get { return m_MinHeight; } set { if (Set(ref m_MinHeight, value)) SetDirty(); } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { if (Set(ref m_PreferredWidth, value)) SetDirty(); } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { if (Set(ref m_PreferredHeight, value)) SetDirty(); } }
        public virtual int layoutPriority { get { return m_LayoutPriority; } set { if (Set(ref m_LayoutPriority, value)) SetDirty(); } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        static bool Set<T>(ref T field, T value) { if (EqualityComparer<T>.Default.Equals(field, value)) return false; field = value; return true; }
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { SetDirty(); base.OnDisable(); }
        protected void SetDirty() { if (IsActive() && transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt); }
    }

    public static partial class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
        public static float GetPreferredSize(RectTransform rect, int axis) { return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect); }
        public static float GetMinWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.minWidth, 0); }
        public static float GetMinHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.minHeight, 0); }
        public static float GetPreferredWidth(RectTransform rect) { return Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0)); }
        public static float GetPreferredHeight(RectTransform rect) { return Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0)); }

        // Among the enabled, non-ignoring ILayoutElements on the rect's GameObject, the highest layoutPriority
        // with a value >= 0 wins (largest value on a tie); none gives defaultValue.
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0;
            float result = defaultValue;
            int best = int.MinValue;
            foreach (var c in rect.GetComponents<Component>())
            {
                var e = c as ILayoutElement;
                if (e == null || (c is Behaviour b && (!b.enabled || !b.gameObject.activeInHierarchy))) continue;
                if (c is ILayoutIgnorer ig && ig.ignoreLayout) continue;
                float v = property(e);
                if (v < 0) continue;
                int p = e.layoutPriority;
                if (p > best) { best = p; result = v; }
                else if (p == best && v > result) result = v;
            }
            return result;
        }
    }

    public partial class LayoutRebuilder
    {
        static readonly List<RectTransform> s_Pending = new List<RectTransform>();

        // Queued; the rebuild runs at the next canvas update (Canvas.ForceUpdateCanvases) or a forced rebuild.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            // Queues the given rect itself; Unity instead walks up to the outermost parent that
            // has an enabled layout group and queues that root for the canvas rebuild.
            if (rect != null && !s_Pending.Contains(rect)) s_Pending.Add(rect);
        }

        internal static void RebuildPending()
        {
            var list = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var r in list) if (r != null && r.gameObject.activeInHierarchy) ForceRebuildLayoutImmediate(r);
        }

        // Layout inputs are calculated children first, then controllers set the layout parents first,
        // horizontally and then vertically.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            s_Pending.Remove(layoutRoot);
            var elements = layoutRoot.GetComponentsInChildren<ILayoutElement>();
            // Controllers run in component search order; Unity, for each object, runs
            // ILayoutSelfController components before the other controllers on it.
            var controllers = layoutRoot.GetComponentsInChildren<ILayoutController>();
            for (int i = elements.Length - 1; i >= 0; i--) if (Enabled(elements[i])) elements[i].CalculateLayoutInputHorizontal();
            foreach (var c in controllers) if (Enabled(c)) c.SetLayoutHorizontal();
            for (int i = elements.Length - 1; i >= 0; i--) if (Enabled(elements[i])) elements[i].CalculateLayoutInputVertical();
            foreach (var c in controllers) if (Enabled(c)) c.SetLayoutVertical();
        }

        static bool Enabled(object o) { return !(o is Behaviour b) || b.enabled; }
    }
}
