using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// A component that handles rendering of the video background provided by Vuforia.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class VideoBackgroundBehaviour : VideoBackgroundAbstractBehaviour
    {
    }
}
