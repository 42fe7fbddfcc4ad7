using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// This class is responsible for registering MultiTarget with Vuforia.
    /// </summary>
    public class MultiTargetBehaviour : MultiTargetAbstractBehaviour
    {
    }
}
