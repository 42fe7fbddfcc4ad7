// Stand-in for Unity's AssetBundle and AssetBundleRequest (UnityEngine): a bundle yields one placeholder GameObject named after its file.
using System;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        GameObject m_Placeholder;

        internal static AssetBundle Create(string bundleName)
        {
            var go = new GameObject(bundleName);
            GameObject.s_All.Remove(go);
            return new AssetBundle { name = bundleName, m_Placeholder = go };
        }

        /// <summary>
        /// Yields only the placeholder GameObject, not the bundle's real assets, and the request is
        /// finished at once rather than loading asynchronously as in Unity.
        /// </summary>
        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
        {
            var all = m_Placeholder != null && typeof(T).IsAssignableFrom(typeof(GameObject)) ? new Object[] { m_Placeholder } : new Object[0];
            return new AssetBundleRequest(all);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && m_Placeholder != null) Object.DestroyImmediate(m_Placeholder);
            m_Placeholder = null;
        }
    }

    public partial class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] m_All;
        internal AssetBundleRequest(Object[] all) { m_All = all; m_IsDone = true; }
        public Object[] allAssets { get { return m_All; } }
    }
}
