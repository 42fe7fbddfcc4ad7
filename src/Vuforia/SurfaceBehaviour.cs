namespace Vuforia
{
    /// <summary>
    /// A MonoBehaviour that implements the Vuforia Surface API.
    /// </summary>
    public class SurfaceBehaviour : SurfaceAbstractBehaviour
    {
    }
}
