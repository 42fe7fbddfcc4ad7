using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// This component places a "mask" shader on the renderer of the containing game object
    /// that prevents all non MaskIn objects in the scene from rendering on top.
    /// </summary>
    public class MaskOutBehaviour : MaskOutAbstractBehaviour
    {
        void Start()
        {
            // When Vuforia is disabled, nothing is changed and the renderer keeps its own
            // materials.
            if (VuforiaRuntimeUtilities.IsVuforiaEnabled())
            {
                var renderer = GetComponent<Renderer>();

                int count = renderer.materials.Length;
                if (count == 1)
                {
                    renderer.sharedMaterial = maskMaterial;
                }
                else
                {
                    // Every material slot gets the mask, so no submesh keeps its own look. For
                    // example, 3 slots give an array of 3 mask entries.
                    Material[] materials = new Material[count];
                    for (int i = 0; i < count; ++i)
                    {
                        materials[i] = maskMaterial;
                    }

                    renderer.sharedMaterials = materials;
                }
            }
        }
    }
}
