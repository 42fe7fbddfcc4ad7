// Stand-in for TextMesh Pro's TextMeshPro component (TMPro): a plain text component keeping its settings.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Center }

    public class TextMeshPro : MonoBehaviour
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public Color color = Color.white;
    }
}
