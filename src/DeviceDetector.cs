using UnityEngine;

// The screen's physical size class: short side in inches and the density scale (160 dpi = 1).
public static class DeviceDetector
{
    private const float BaseDpi = 160f;

    private static float dpi
    {
        get { return Screen.dpi > 0f ? Screen.dpi : BaseDpi; }
    }

    public static float shortSide
    {
        get { return Mathf.Min(Screen.width, Screen.height) / dpi; }
    }

    public static float scaleFactor
    {
        get { return dpi / BaseDpi; }
    }
}
