/*
 * On each enable, overwrites the global shadow distance and near-plane offset in QualitySettings,
 * if their flags are set; nothing here restores the old values.
 */
using UnityEngine;

public class QualitySettingsHelper : MonoBehaviour {

    public bool setShadowDistance       = false;
    public bool setShadowNearPlane      = false;

    public float newShadowDistance      = 1.0f;
    public float newShadowNearPlane     = 0.5f;

    void OnEnable() {
        if (setShadowDistance) {
            QualitySettings.shadowDistance = newShadowDistance;
        }
        if (setShadowNearPlane) {
            QualitySettings.shadowNearPlaneOffset = newShadowNearPlane;
        }
    }
}
