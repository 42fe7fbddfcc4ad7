using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// 3D extension to Shadow component.
    /// Effect Distance on the x, y, and z axis can now be set.
    /// </summary>
    [AddComponentMenu("UI/Effects/Shadow 3D", 14)]
    public class Shadow3D : BaseMeshEffect
    {
        [SerializeField]
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField]
        private Vector3 m_EffectDistance = new Vector3(0f, 0f, 0.006f);
        [SerializeField]
        private bool m_UseGraphicAlpha = true;

        protected Shadow3D()
        {}

        public Color effectColor
        {
            get { return m_EffectColor; }
            set
            {
                m_EffectColor = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public Vector3 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                // Each axis is clamped to ±600 before the equality check, so a value that matches
                // after clamping does not dirty the mesh.
                if (value.x > 600)
                    value.x = 600;
                if (value.x < -600)
                    value.x = -600;
                if (value.y > 600)
                    value.y = 600;
                if (value.y < -600)
                    value.y = -600;
                if(value.z > 600)
                    value.z = 600;
                if(value.z < -600)
                    value.z = -600;

                if (m_EffectDistance == value)
                    return;

                m_EffectDistance = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public bool useGraphicAlpha
        {
            get { return m_UseGraphicAlpha; }
            set
            {
                m_UseGraphicAlpha = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, Vector3 distance)
        {
            // Each vertex in range gets one appended copy, so reserving twice the count avoids
            // growing the list inside the loop.
            var verticesCount = verts.Count * 2;
            if (verts.Capacity < verticesCount)
                verts.Capacity = verticesCount;

            // The entry at i becomes the shadow and the untouched copy goes after it, so originals
            // are drawn after the shadows. `end` is fixed beforehand, so appended copies are never
            // revisited.
            for (int i = start;i < end; ++i)
            {
                var vt = verts[i];
                verts.Add(vt);
                vt.position += distance;    // Here is where we modify the position of the duplicated verts
                var newColor = color;
                if (m_UseGraphicAlpha)
                    // maintain the same alpha so it follows against the original image
                    newColor = new Color32(newColor.r, newColor.g, newColor.b, (byte)((newColor.a * verts[i].color.a) / 255));
                vt.color = newColor;
                verts[i] = vt;
            }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, Vector3 distance)
        {
            // Duplicate the verts and modify the position by the effect distance, set the vert color also
            var verticesCount = verts.Count * 2;
            if (verts.Capacity < verticesCount)
                verts.Capacity = verticesCount;
            ApplyShadowZeroAlloc(verts, color, start, end, distance);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            // UI elements still require Image or Text component to call this method so, 
            // check if this Shadow3D is active and exit if not (mainly for skipping background in Popups)
            if (!IsActive())
                return;

            // Move the original verts back by the effect distance
            var uiVertex = new UIVertex();
            // The originals shift by -distance and the shadows later shift by +distance from that.
            // The net result is that the visible graphic moves and its shadow stays at the
            // authored position.
            for(int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref uiVertex, i);
                uiVertex.position -= effectDistance;
                vh.SetUIVertex(uiVertex, i);
            }

            // A pooled list must go back through Release, which clears it.
            var originalVerts = ListPool<UIVertex>.Get();
            vh.GetUIVertexStream(originalVerts);

            // Here's where we make the duplicated verts and shift the shadow verts by the effect distance
            ApplyShadow(originalVerts, effectColor, 0, originalVerts.Count, effectDistance);
            // The VertexHelper still holds the old vertices and must be emptied before the
            // combined stream is added.
            vh.Clear();

            // Need to clear the vh and refill the shadow verts and the original verts now if we want to get the shadowing (No shadow if we don't do this)
            vh.AddUIVertexTriangleStream(originalVerts);
            ListPool<UIVertex>.Release(originalVerts);
        }
    }
}
