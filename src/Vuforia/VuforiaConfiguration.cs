/*
 * Concrete configuration type that the component factory instantiates as a ScriptableObject.
 */
namespace Vuforia
{
    public class VuforiaConfiguration : VuforiaAbstractConfiguration
    {
    }
}
