// Stand-in for Unity's Graphic, MaskableGraphic, IMeshModifier and CanvasRenderer: UI drawables whose mesh is rebuilt and kept.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed partial class CanvasRenderer : Component
    {
        float m_Alpha = 1f;
        public Mesh HostMesh;
        /// <summary>
        /// Only keeps the mesh in HostMesh; a real CanvasRenderer hands it on to be drawn.
        /// </summary>
        public void SetMesh(Mesh mesh) { HostMesh = mesh; }
        public void SetAlpha(float alpha) { m_Alpha = alpha; }
    }
}

namespace UnityEngine.UI
{
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }

    public abstract partial class Graphic : UIBehaviour
    {
        static readonly List<Graphic> s_Dirty = new List<Graphic>();
        static Material s_DefaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] bool m_RaycastTarget = true;
        bool m_VertsDirty = true;
        readonly List<UIVertex> m_HostVerts = new List<UIVertex>();
        readonly List<int> m_HostIndices = new List<int>();

        public static Material defaultGraphicMaterial
        {
            get { if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("UI/Default")); return s_DefaultMaterial; }
        }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
        }
        public virtual Texture mainTexture { get { return null; } }
        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public CanvasRenderer canvasRenderer
        {
            get { var r = GetComponent<CanvasRenderer>(); return r != null ? r : gameObject.AddComponent<CanvasRenderer>(); }
        }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        /// <summary>
        /// Empty here, so a material or texture change starts no rebuild; Unity marks the material
        /// dirty and queues the graphic for a canvas rebuild.
        /// </summary>
        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty()
        {
            m_VertsDirty = true;
            if (!s_Dirty.Contains(this)) s_Dirty.Add(this);
        }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { s_Dirty.Remove(this); base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange() { SetVerticesDirty(); }

        /// <summary>
        /// Returns the plain rect with no pixel snapping, unlike Unity, which rounds it to pixels
        /// on a pixel-perfect screen-space canvas.
        /// </summary>
        public Rect GetPixelAdjustedRect() { return rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0); }

        // Mesh rebuild: OnPopulateMesh, then every enabled IMeshModifier on this GameObject; the result is kept.
        public void HostRebuild() { m_VertsDirty = false; s_Dirty.Remove(this); UpdateGeometry(); }

        protected virtual void UpdateGeometry()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (var c in GetComponents<Component>())
                if (c is IMeshModifier m && (!(c is Behaviour b) || b.enabled)) m.ModifyMesh(vh);
            // Vertices and indices are kept on the graphic and no mesh goes to the CanvasRenderer,
            // whereas Unity fills a mesh and passes it to canvasRenderer.SetMesh.
            m_HostVerts.Clear(); m_HostVerts.AddRange(vh.HostVertices());
            m_HostIndices.Clear(); m_HostIndices.AddRange(vh.HostIndices());
        }

        // The vertices and triangle indices of the last rebuild (a dirty graphic is rebuilt first).
        public List<UIVertex> HostVertices { get { if (m_VertsDirty) HostRebuild(); return m_HostVerts; } }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        internal static void RebuildDirty() { foreach (var g in s_Dirty.ToArray()) if (g != null) g.HostRebuild(); s_Dirty.Clear(); }

        // Raycast test for a screen point: active, raycast target, inside the rect, accepted by filters.
        bool Raycast(Vector2 sp, Camera eventCamera)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Component>())
                    if (c is ICanvasRaycastFilter f && (!(c is Behaviour b) || b.enabled) && !f.IsRaycastLocationValid(sp, eventCamera)) return false;
                if (t.GetComponent<Canvas>() != null) break;
            }
            return true;
        }

        internal bool HostHitTest(Vector2 sp, Canvas c)
        {
            if (!raycastTarget || !IsActive() || rectTransform == null) return false;
            Camera cam = c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
            Vector3 local;
            if (cam == null) local = transform.InverseTransformPoint(new Vector3(sp.x, sp.y, 0f));
            else
            {
                var ray = cam.ScreenPointToRay(new Vector3(sp.x, sp.y, 0f));
                Vector3 n = transform.forward;
                float den = Vector3.Dot(ray.direction, n);
                if (Mathf.Abs(den) < 1e-6f) return false;
                float d = Vector3.Dot(transform.position - ray.origin, n) / den;
                if (d < 0f) return false;
                local = transform.InverseTransformPoint(ray.origin + ray.direction * d);
            }
            if (!rectTransform.rect.Contains(new Vector2(local.x, local.y))) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled) { if (!g.blocksRaycasts) return false; if (g.ignoreParentGroups) break; }
            }
            return Raycast(sp, cam);
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }
}
