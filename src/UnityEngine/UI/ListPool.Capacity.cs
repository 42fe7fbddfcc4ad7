using System.Collections.Generic;

namespace UnityEngine.UI
{
    internal static partial class ListPool<T>
    {
        // An empty list from the pool that can hold at least capacity items without growing.
        public static List<T> Get(int capacity)
        {
            List<T> list = s_ListPool.Get();
            if (list.Capacity < capacity)
            {
                list.Capacity = capacity;
            }
            return list;
        }
    }
}
