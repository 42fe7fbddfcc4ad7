using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Pool of reusable lists; lists are cleared when released.
    /// </summary>
    internal static partial class ListPool<T>
    {
        /// <summary>
        /// Nothing runs on get and Clear runs on release, so Get hands out empty lists. A list must
        /// not be used after it has been released.
        /// </summary>
        private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null, l => l.Clear());

        public static List<T> Get()
        {
            return s_ListPool.Get();
        }

        public static void Release(List<T> toRelease)
        {
            s_ListPool.Release(toRelease);
        }
    }
}
