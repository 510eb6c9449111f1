// Stand-in for UnityEngine.AssetBundle: bundles cannot be read here, so a bundle holds no assets (mainAsset null).
using System;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal Object m_MainAsset;
        public Object mainAsset { get { return m_MainAsset; } }
        public Object[] LoadAllAssets() { return m_MainAsset != null ? new[] { m_MainAsset } : new Object[0]; }
        public void Unload(bool unloadAllLoadedObjects) { if (unloadAllLoadedObjects && m_MainAsset != null) Destroy(m_MainAsset); m_MainAsset = null; }
    }
}
