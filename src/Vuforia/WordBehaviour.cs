namespace Vuforia
{
    /// <summary>
    /// This class is responsible for registering Word with Vuforia
    /// </summary>
    public class WordBehaviour : WordAbstractBehaviour
    {
    }
}
