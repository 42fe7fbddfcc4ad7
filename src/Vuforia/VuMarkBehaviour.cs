namespace Vuforia
{
    /// <summary>
    /// This class is responsible for registering VuMark with Vuforia.
    /// </summary>
    public class VuMarkBehaviour : VuMarkAbstractBehaviour
    {
    }
}
