using UnityEngine;

namespace EvviVan
{
    //assets.unity3d.com/packages/utilities/integration/amazon-web-service-sdk-for-unity-build-25688
    public abstract class AWS_Analytics : MonoBehaviour
    {

    }
}
