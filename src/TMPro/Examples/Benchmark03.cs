/*
 * At Start, fills the scene with NumberOfNPC yellow "@" labels at the origin. They are built as
 * TextMeshPro when SpawnType is 0 and as legacy TextMesh for any other value; Awake does nothing.
 */
using UnityEngine;

namespace TMPro.Examples
{
    public class Benchmark03 : MonoBehaviour
    {
        public int SpawnType;
        public int NumberOfNPC = 12;
        public Font TheFont;

        void Awake()
        {
        }

        // Use this for initialization
        void Start()
        {
            for (int i = 0; i < NumberOfNPC; i++)
            {
                // Adding a bunch of Text to a scene

                if (SpawnType == 0) // Use TextMeshPro ASCII Characters
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMeshPro text = go.AddComponent<TextMeshPro>();
                    text.alignment = TextAlignmentOptions.Center;
                    text.fontSize = 96;
                    text.text = "@";
                    text.color = new Color32(255, 255, 0, 255); // Yellow                    

                }
                else // Use TextMesh ASCII Characters
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMesh text = go.AddComponent<TextMesh>();

                    // This Renderer is the one Unity adds alongside TextMesh. It is given
                    // TheFont's material so it samples that font's glyph texture, and TheFont must
                    // be assigned or this line throws.
                    go.GetComponent<Renderer>().sharedMaterial = TheFont.material;

                    text.font = TheFont;
                    text.anchor = TextAnchor.MiddleCenter;
                    text.fontSize = 96;
                    text.color = new Color32(255, 255, 0, 255);
                    text.text = "@";
                }
            }
        }
    }
}
