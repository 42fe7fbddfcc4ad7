using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Pool of reusable hash sets; sets are cleared when released.
    /// </summary>
    internal static class HashSetPool<T>
    {
        private static readonly ObjectPool<HashSet<T>> s_HashSetPool = new ObjectPool<HashSet<T>>(null, s => s.Clear());

        public static HashSet<T> Get()
        {
            return s_HashSetPool.Get();
        }

        public static void Release(HashSet<T> toRelease)
        {
            s_HashSetPool.Release(toRelease);
        }
    }
}
