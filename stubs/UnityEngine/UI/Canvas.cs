// Stand-in for Unity's Canvas, CanvasGroup, RenderMode and ICanvasRaycastFilter (UnityEngine): UI roots and group state.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    public sealed partial class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;

        // Runs pending layout rebuilds, then rebuilds dirty graphics' meshes (Unity does this before rendering).
        public static void ForceUpdateCanvases()
        {
            LayoutRebuilder.RebuildPending();
            Graphic.RebuildDirty();
        }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }
}
