namespace Vuforia
{
    /// <summary>
    /// A MonoBehaviour that implements the Vuforia Reconstruction API.
    /// </summary>
    public class ReconstructionBehaviour : ReconstructionAbstractBehaviour
    {
    }
}
