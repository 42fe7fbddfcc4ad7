namespace Vuforia
{
    /// <summary>
    /// A MonoBehaviour for the Model Reconstruction feature, starting from a target.
    /// </summary>
    public class ReconstructionFromTargetBehaviour : ReconstructionFromTargetAbstractBehaviour
    {
    }
}
