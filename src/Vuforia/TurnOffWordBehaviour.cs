using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// This component will disable the MeshRenderer and Text component when the application starts.
    /// Add this script as a component to the 3D Text prefab. 
    /// </summary>
    public class TurnOffWordBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Unity Awake() method.
        /// </summary>
        void Awake()
        {
            // The text is removed only while Vuforia runs. Otherwise the prefab shows as authored.
            if (VuforiaRuntimeUtilities.IsVuforiaEnabled())
            {
                var meshRenderer = GetComponent<MeshRenderer>();
                Destroy(meshRenderer);

                // Find searches only direct children named exactly "Text". If there is none, only
                // the renderer is removed.
                var textObject = transform.Find("Text");
                if (textObject != null)
                {
                    Destroy(textObject.gameObject);
                }
            }
        }
    }
}
