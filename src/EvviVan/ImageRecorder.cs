/*
 * Empty subclass binding UT_ImageRecorder to the IImageRecorder interface; adds no members.
 */
using EvviVan;

namespace EvviVan
{
    public class ImageRecorder : UT_ImageRecorder, IImageRecorder
    {

    }
}
