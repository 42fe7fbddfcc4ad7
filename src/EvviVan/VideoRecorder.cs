/*
 * Empty subclass binding GIF_VideoRecorder to the IVideoRecorder interface; adds no members.
 */
using EvviVan;

namespace EvviVan
{
    public class VideoRecorder : GIF_VideoRecorder, IVideoRecorder
    {

    }
}
