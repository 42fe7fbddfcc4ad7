// Stand-in for Unity's BaseMeshEffect and Shadow (UnityEngine.UI): mesh modifiers run by Graphic's rebuild.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract partial class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        Graphic m_Graphic;
        protected BaseMeshEffect() { }
        protected Graphic graphic { get { if (m_Graphic == null) m_Graphic = GetComponent<Graphic>(); return m_Graphic; } }
        protected override void OnEnable() { base.OnEnable(); if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDisable(); }
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public partial class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] bool m_UseGraphicAlpha = true;
        protected Shadow() { }

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; Dirty(); } }
        void Dirty() { if (graphic != null) graphic.SetVerticesDirty(); }

        // Appends a copy of verts[start..end) and turns the originals into the shadow (offset, shadow colour),
        // so the shadow comes first in the stream and is drawn under the graphic.
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                var v = verts[i];
                verts.Add(v);
                v.position.x += x;
                v.position.y += y;
                var c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                verts[i] = v;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            ApplyShadow(verts, effectColor, 0, verts.Count, m_EffectDistance.x, m_EffectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
