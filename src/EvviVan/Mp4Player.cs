/*
 * Empty subclass binding AVP_VideoPlayer to the IVideoPlayer interface; adds no members.
 */
using EvviVan;

namespace EvviVan
{
    public class Mp4Player : AVP_VideoPlayer, IVideoPlayer
    {

    }
}
