/*
 * Empty subclass binding VF_CameraController to the ICameraController interface; adds no members.
 */
using EvviVan;

namespace EvviVan
{
    public class CameraController : VF_CameraController, ICameraController
    {

    }
}
