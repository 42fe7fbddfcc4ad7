namespace UnityEngine.UI
{
    /// <summary>
    /// RawImage subclass with texture scaling.
    /// </summary>
    public class ScaledRawImage : RawImage
    {
        [SerializeField]
        private Texture m_ScaledTexture;
        [SerializeField]
        private ScaleMode m_ScaleMode = ScaleMode.ScaleToFit;
        protected Rect m_ScaledUVRect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// The mesh always maps UVs 0..1 across one quad and ignores RawImage.uvRect; fitting and
        /// cropping come from moving the quad's corners.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            Texture mainTexture = this.mainTexture;
            vh.Clear();

            if (mainTexture != null)
            {
                // Calculate the correct UV offset and tiling
                CalculateUVs();

                var rect = GetPixelAdjustedRect();

                var v = new Vector4(rect.x, rect.y, rect.x + rect.width, rect.y + rect.height);

                Color32 color32 = color;

                // The quad grows on every side by this amount, so with pivot 0.5 its width becomes
                // rect.width / uvWidth. Example: uvWidth 0.5, offset 0.25 gives 0.5 * rect.width
                // per side, so the quad is twice as wide. uvWidth 2, offset -0.5 gives -0.25 *
                // rect.width per side, so the quad is half as wide.
                float UVoffsetX = (m_ScaledUVRect.x / m_ScaledUVRect.width) * rect.width;
                float UVoffsetY = (m_ScaledUVRect.y / m_ScaledUVRect.height) * rect.height;

                vh.AddVert(new Vector3(v.x - UVoffsetX, v.y - UVoffsetY), color32, new Vector2(0f, 0f));
                vh.AddVert(new Vector3(v.x - UVoffsetX, v.w + UVoffsetY), color32, new Vector2(0f, 1f));
                vh.AddVert(new Vector3(v.z + UVoffsetX, v.w + UVoffsetY), color32, new Vector2(1f, 1f));
                vh.AddVert(new Vector3(v.z + UVoffsetX, v.y - UVoffsetY), color32, new Vector2(1f, 0f));

                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(2, 3, 0);

            }
        }

        // Override this method to calculate the proper uvRect depending on the texture size and draw area
        protected virtual void CalculateUVs()
        {
            if (texture == null)
                return;

            Texture tex = mainTexture;
            RectTransform rectTransform = GetComponent<RectTransform>();
            Rect uiRect = rectTransform.rect;                       // Get the Rect of the UI
            Vector2 pivot = rectTransform.pivot;                    // Need the pivot as well to calculate the correct offset on the uvRect

            switch (m_ScaleMode)
            {
                case ScaleMode.StretchToFill:
                    // With a full 0..1 rect the offsets are zero and the quad matches the rect.
                    m_ScaledUVRect = new Rect(0f, 0f, 1f, 1f);      // Reset uvRect, no scaling need
                    break;
                case ScaleMode.ScaleAndCrop:

                    // ScaleAndCrop
                    // Use the smaller ratio from the ui area and the texture as the scale factor for 1 pixel 
                    // Then figure out the width/height for the uvRect using the ui area and the scale factor
                    float uiToTextureratio = ((float)tex.width / tex.height < uiRect.width / uiRect.height) ? uiRect.width / tex.width : uiRect.height / tex.height;
                    // Example: a 200x100 texture in a 100x100 rect has ratio 2, which is not below
                    // 1, so the factor is 100/100 = 1. That gives uvWidth 0.5 and uvHeight 1: only
                    // half the width fits.
                    float uvWidth = uiRect.width / (uiToTextureratio * tex.width);
                    float uvHeight = uiRect.height / (uiToTextureratio * tex.height);

                    // This keeps the window anchored at the pivot: pivot 0.5 with uvWidth 0.5
                    // gives 0.25, the centered half.
                    float uvOffsetX = pivot.x - pivot.x * uvWidth;
                    float uvOffsetY = pivot.y - pivot.y * uvHeight;

                    m_ScaledUVRect = new Rect(uvOffsetX, uvOffsetY, uvWidth, uvHeight);
                    break;
                case ScaleMode.ScaleToFit:

                    // ScaleToFit
                    // Use the larger ratio from the ui area and the texture as the scale factor for 1 pixel 
                    // Do the calculation then same as the previous one     
                    uiToTextureratio = ((float)tex.width / tex.height > uiRect.width / uiRect.height) ? uiRect.width / tex.width : uiRect.height / tex.height;
                    // With the same 200x100 texture and 100x100 rect, 2 > 1 gives a factor of 0.5.
                    // That yields uvWidth 1 and uvHeight 2, so the whole texture fits with spare
                    // height.
                    uvWidth = uiRect.width / (uiToTextureratio * tex.width);
                    uvHeight = uiRect.height / (uiToTextureratio * tex.height);

                    uvOffsetX = pivot.x - pivot.x * uvWidth;
                    uvOffsetY = pivot.y - pivot.y * uvHeight;

                    m_ScaledUVRect = new Rect(uvOffsetX, uvOffsetY, uvWidth, uvHeight);
                    break;
            }
        }
    }
}
