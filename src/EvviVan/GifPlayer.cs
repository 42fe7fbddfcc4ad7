/*
 * Empty subclass binding GIF_VideoPlayer to the IVideoPlayer interface; adds no members.
 */
using EvviVan;

namespace EvviVan
{
    public class GifPlayer : GIF_VideoPlayer, IVideoPlayer
    {

    }
}
