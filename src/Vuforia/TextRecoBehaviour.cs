namespace Vuforia
{
    /// <summary>
    /// This class is responsible for registering TextReco tracker with
    /// Vuforia.
    /// </summary>
    public class TextRecoBehaviour : TextRecoAbstractBehaviour
    {
    }
}
