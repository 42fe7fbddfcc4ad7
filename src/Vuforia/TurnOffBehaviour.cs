using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// This component disables MeshFilter and renderers when the application starts.
    /// Add this script as a component to the same object as the MeshFilter and Renderer components. 
    /// </summary>
    public class TurnOffBehaviour : TurnOffAbstractBehaviour
    {
        /// <summary>
        /// Unity Awake() method.
        /// </summary>
        void Awake()
        {
            // The mesh is removed only while Vuforia runs. Otherwise the object stays visible as
            // authored.
            if (VuforiaRuntimeUtilities.IsVuforiaEnabled())
            {
                MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
                // Both the renderer and the filter are destroyed, so the object draws nothing at
                // runtime.
                UnityEngine.Object.Destroy(meshRenderer);

                MeshFilter meshFilter = GetComponent<MeshFilter>();
                UnityEngine.Object.Destroy(meshFilter);
            }
        }
    }
}
