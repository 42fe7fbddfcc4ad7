using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// This class is responsible for registering an image target with Vuforia.
    /// </summary>
    public class ImageTargetBehaviour : ImageTargetAbstractBehaviour
    {
    }
}
