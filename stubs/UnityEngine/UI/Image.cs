// Stand-in for Unity's Image, RawImage and Text (UnityEngine.UI): plain UI drawables keeping their state.
using System;

namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_PreserveAspect;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { float v = Mathf.Clamp01(value); if (v == m_FillAmount) return; m_FillAmount = v; SetVerticesDirty(); }
        }

        // A filled image shows the left fillAmount part of its rect (plain horizontal fill).
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            // Sliced and Tiled images draw as one plain quad here, and the sprite's UVs, borders
            // and preserveAspect are not used; Unity slices by the sprite borders, tiles it and
            // maps its texture coordinates.
            if (m_Type != Type.Filled) return;
            var r = GetPixelAdjustedRect();
            float x = r.xMin + r.width * m_FillAmount;
            var v = new UIVertex();
            for (int i = 2; i <= 3; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                v.position.x = x; v.uv0.x = m_FillAmount;
                vh.SetUIVertex(v, i);
            }
        }
    }

    public partial class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture { get { return m_Texture; } }
        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            var v = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                v.uv0 = new Vector2(m_UVRect.x + v.uv0.x * m_UVRect.width, m_UVRect.y + v.uv0.y * m_UVRect.height);
                vh.SetUIVertex(v, i);
            }
        }
    }

    public partial class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set { string v = value ?? string.Empty; if (v == m_Text) return; m_Text = v; SetVerticesDirty(); SetLayoutDirty(); }
        }

        // Plain text metrics: each character half the font size wide, each line 1.15 font sizes high.
        public virtual float preferredWidth
        {
            get { float w = 0; foreach (var line in m_Text.Split('\n')) w = Mathf.Max(w, line.Length * m_FontSize * 0.5f); return w; }
        }
        public virtual float preferredHeight { get { return string.IsNullOrEmpty(m_Text) ? 0f : m_Text.Split('\n').Length * m_FontSize * 1.15f; } }
        public virtual float minWidth { get { return 0; } }
        public virtual float minHeight { get { return 0; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        // One quad per visible character laid out left to right, so the mesh follows the text.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = GetPixelAdjustedRect();
            Color32 c = color;
            float cw = m_FontSize * 0.5f, lh = m_FontSize * 1.15f, y = r.yMax;
            foreach (var line in m_Text.Split('\n'))
            {
                for (int i = 0; i < line.Length; i++)
                {
                    if (char.IsWhiteSpace(line[i])) continue;
                    // Characters sit on a fixed grid from the rect's left edge, with no wrapping,
                    // alignment or font glyph sizes, unlike Unity's Text, which lays out through
                    // the font by its alignment and overflow settings.
                    float x = r.xMin + i * cw;
                    int s = vh.currentVertCount;
                    vh.AddVert(new Vector3(x, y - lh), c, new Vector2(0, 0));
                    vh.AddVert(new Vector3(x, y), c, new Vector2(0, 1));
                    vh.AddVert(new Vector3(x + cw, y), c, new Vector2(1, 1));
                    vh.AddVert(new Vector3(x + cw, y - lh), c, new Vector2(1, 0));
                    vh.AddTriangle(s, s + 1, s + 2);
                    vh.AddTriangle(s + 2, s + 3, s);
                }
                y -= lh;
            }
        }
    }
}
