// Stand-in for Unity's Sprite, Font, TextMesh and TextAnchor (UnityEngine): plain data holders.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            // The pivot argument is dropped and no pivot is kept, unlike Unity.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public sealed partial class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed partial class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; }
    }
}
