namespace Vuforia
{
    /// <summary>
    /// A custom behaviour that implements User Defined Target (UDT) building functionality.
    /// </summary>
    public class UserDefinedTargetBuildingBehaviour : UserDefinedTargetBuildingAbstractBehaviour
    {
    }
}
