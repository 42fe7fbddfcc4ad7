/*
 * Empty subclass binding AVP_VideoPlayer to IVideoPlayer, the same base as Mp4Player.
 */
using EvviVan;

namespace EvviVan
{
    public class SceneVideoPlayer : AVP_VideoPlayer, IVideoPlayer
    {

    }
}
