/*
 * Empty subclass binding NS_VideoSharer to the IGalleryController interface; adds no members.
 */
using EvviVan;

namespace EvviVan
{
    public class GalleryController : NS_VideoSharer, IGalleryController
    {

    }
}
