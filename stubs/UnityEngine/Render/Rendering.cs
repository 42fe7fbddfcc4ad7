// Stand-in for Unity's UnityEngine.Rendering namespace (src/MeshTools.cs imports it; nothing else is used from it).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
