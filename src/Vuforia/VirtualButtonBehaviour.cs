namespace Vuforia
{
    /// <summary>
    /// A simple virtual button -- see VirtualButtonAbstractBehaviour
    /// </summary>
    public class VirtualButtonBehaviour : VirtualButtonAbstractBehaviour
    {
    }
}
