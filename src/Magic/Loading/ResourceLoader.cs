using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Loads prefabs through Addressables and keeps them by GUID for PoolManager.
    /// </summary>
    public class ResourceLoader : SingletonNoEdit<ResourceLoader>
    {
        private readonly Dictionary<string, GameObject> loadedPrefabs = new Dictionary<string, GameObject>();

        public override void Awake()
        {
            base.Awake();
            LoadSchedulerNotifier.IsReady = true;
        }

        private void OnDestroy()
        {
            LoadSchedulerNotifier.IsReady = false;
        }

        /// <summary>
        /// Loads the asset, unless it is already loaded and force is off, then calls onLoaded
        /// (also when the load failed: GetPrefab then returns null). With async off the prefab is
        /// taken from the catalog at once and onLoaded runs before this returns.
        /// </summary>
        public void LoadSingle(MagicAsset asset, bool force, Action onLoaded, bool async = true)
        {
            if (!force && GetPrefab(asset))
            {
                onLoaded?.Invoke();
                return;
            }

            AsyncOperationHandle<GameObject> handle = asset.LoadAssetAsync<GameObject>();
            if (async)
            {
                StartCoroutine(WaitForLoad(asset, handle, onLoaded));
            }
            else
            {
                loadedPrefabs[asset.Guid] = handle.WaitForCompletion();
                onLoaded?.Invoke();
            }
        }

        private IEnumerator WaitForLoad(MagicAsset asset, AsyncOperationHandle<GameObject> handle, Action onLoaded)
        {
            yield return handle;
            loadedPrefabs[asset.Guid] = handle.Result;
            onLoaded?.Invoke();
        }

        public GameObject GetPrefab(MagicAsset asset)
        {
            return loadedPrefabs.TryGetValue(asset.Guid, out GameObject prefab) ? prefab : null;
        }
    }
}
