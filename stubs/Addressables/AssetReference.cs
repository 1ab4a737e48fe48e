// A small replacement of the asset-loading library, written for this project: a serialized reference to an asset of the catalog.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField]
        private string m_AssetGUID = "";

        private IAssetOperation loaded;

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public virtual string AssetGUID => m_AssetGUID;

        /// <summary>The asset loaded by LoadAssetAsync, null before it finishes and after ReleaseAsset.</summary>
        public Object Asset => loaded != null && !loaded.Released && loaded.IsDone ? loaded.Result as Object : null;

        public AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.InstantiateAsync(m_AssetGUID, parent, instantiateInWorldSpace);
        }

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            AsyncOperationHandle<TObject> handle = Addressables.LoadAssetAsync<TObject>(m_AssetGUID);
            loaded = handle.Operation;
            return handle;
        }

        public void ReleaseAsset()
        {
            if (loaded != null)
            {
                loaded.Released = true;
            }
            loaded = null;
        }

        public void ReleaseInstance(GameObject instance)
        {
            if (instance != null)
            {
                Object.Destroy(instance);
            }
        }
    }
}
