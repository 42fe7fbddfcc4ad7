/*
 * Gives up to four enabled objects each its own layer, 8 to 11, so that the lights inside each one
 * affect only that object plus layer 12. A static slot array shared by all instances assigns the
 * layers. OnEnable claims a slot, moves the object's hierarchy onto the slot's layer and narrows
 * the masks of its child lights. OnDisable frees the slot for the next object.
 */
using UnityEngine;

public class LightingMask : MonoBehaviour {

    /// <summary>
    /// One entry per slot, shared across all instances; slot i maps to layer 8 + i.
    /// </summary>
    private static GameObject[] _maskedGOs = new GameObject[4];

    /// <summary>
    /// Stays -1 when all four slots were taken, and then OnDisable has nothing to release.
    /// </summary>
    private int _maskedIndex = -1;
    
    private void OnEnable() 
    {
        if (_maskedGOs == null)
        {
            _maskedGOs = new GameObject[4];
        }

        for (int i = 0; i < _maskedGOs.Length; i++)
        {
            // An object can reclaim its own slot, so re-enabling it keeps the same layer.
            if (_maskedGOs[i] == null || _maskedGOs[i] == gameObject)
            {
                _maskedIndex = i;
                _maskedGOs[i] = gameObject;

                int layer = 8 + _maskedIndex;
                // For example, slot 1 gives layer 9 and mask 512 + 4096 = 4608.
                int mask = (1 << layer) + (1 << 12);

                SetLayerRecursively(gameObject, layer);
                Light[] childLights = gameObject.GetComponentsInChildren<Light>();
                foreach (Light childLight in childLights)
                {
                    // Only lights that light everything, or that already carry one of these slot
                    // masks, are rewritten; other custom masks stay as they are.
                    if (childLight.cullingMask == -1
                        || childLight.cullingMask == 4352   //256 + 4096
                        || childLight.cullingMask == 4608   //512 + 4096
                        || childLight.cullingMask == 5120   //1024 + 4096
                        || childLight.cullingMask == 6144   //2048 + 4096
                        )
                    {
                        childLight.cullingMask = mask;
                    }
                }
                // Stops after the first free slot so the object claims just one.
                break;
            }
        }
    }
    
    private void OnDisable() 
    {
        if (_maskedIndex != -1)
        {
            _maskedGOs[_maskedIndex] = null;
            _maskedIndex = -1;
        }
    }

    private void SetLayerRecursively(GameObject obj, int layer)
    {
        // Only objects on the default layer or one of the four slot layers are moved; children on
        // other layers keep their layer but are still searched.
        if (obj.layer == 0 || obj.layer == 8 || obj.layer == 9 || obj.layer == 10 || obj.layer == 11)
        {
            obj.layer = layer;
        }
        
        foreach (Transform child in obj.transform) 
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
}
