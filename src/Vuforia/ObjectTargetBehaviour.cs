using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// This class is responsible for registering an object target with Vuforia.
    /// </summary>
    public class ObjectTargetBehaviour : ObjectTargetAbstractBehaviour
    {
    }
}
