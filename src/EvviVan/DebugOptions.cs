/*
 * Shared enumerations: an app mode, a material blend mode, and three-state device capability
 * results for face camera, flash and continuous focus, each either UNTESTED or a HAS or NO
 * outcome.
 */
namespace EvviVan
{
    public enum AppMode
    {
        Development,
        Testing,
        Public,
        Undefined
    }

    public enum BlendMode
    {
        Opaque,
        Cutout,
        Fade,
        Transparent
    }

    public enum CameraStatus
    {
        UNTESTED,
        HAS_FACECAM,
        NO_FACECAM
    }

    public enum FlashStatus
    {
        UNTESTED,
        HAS_FLASH,
        NO_FLASH
    }

    public enum FocusStatus
    {
        UNTESTED,
        HAS_CONTINUOUS,
        NO_CONTINUOUS
    }
}
