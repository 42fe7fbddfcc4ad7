using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// This class is responsible for registering a cylinder target with Vuforia.
    /// </summary>
    public class CylinderTargetBehaviour : CylinderTargetAbstractBehaviour
    {
    }
}
