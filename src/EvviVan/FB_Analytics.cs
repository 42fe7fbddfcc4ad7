/*
 * Empty abstract MonoBehaviour with no members; it adds no behavior.
 */
using UnityEngine;

namespace EvviVan
{
    public abstract class FB_Analytics : MonoBehaviour
    {

    }
}
