namespace Vuforia
{
    /// <summary>
    /// This class is responsible for registering Prop with Vuforia.
    /// </summary>
    public class PropBehaviour : PropAbstractBehaviour
    {
    }
}
