using System.Collections.Generic;
using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Makes instances of MagicAssets and takes them back for reuse. An instance carries a
    /// PooledObject on its root; the IPooled components under it hear when it is created for the
    /// pool (a coroutine on the shared coroutine handler), handed out and given back.
    /// </summary>
    public static class PoolManager
    {
        private static readonly Dictionary<string, Stack<PooledObject>> pools = new Dictionary<string, Stack<PooledObject>>();

        /// <summary>
        /// Hands out a released instance of the asset, or a new one made from the prefab that
        /// ResourceLoader loaded. When nothing loaded it yet, the prefab is loaded at once from
        /// the catalog. Returns (null, null) when the asset can't be loaded.
        /// </summary>
        public static (GameObject, PooledObject) Instantiate(MagicAsset asset, Transform parent = null)
        {
            PooledObject pooled = TakeReleased(asset);
            if (pooled != null)
            {
                pooled.transform.SetParent(parent, false);
                pooled.gameObject.SetActive(true);
            }
            else
            {
                GameObject prefab = LoadPrefab(asset);
                if (!prefab)
                {
                    return (null, null);
                }

                GameObject instance = Object.Instantiate(prefab, parent);
                pooled = instance.GetComponent<PooledObject>();
                if (!pooled)
                {
                    pooled = instance.AddComponent<PooledObject>();
                }
                pooled.Asset = asset;
                foreach (IPooled hook in instance.GetComponentsInChildren<IPooled>(true))
                {
                    MagicLibCoroutineHandler.singleton.StartCoroutine(hook.OnPrePool());
                }
            }

            pooled.IsReleased = false;
            foreach (IPooled hook in pooled.GetComponentsInChildren<IPooled>(true))
            {
                hook.OnInstantiate();
            }
            return (pooled.gameObject, pooled);
        }

        /// <summary>
        /// Gives an instance back: its IPooled components hear it, then it is deactivated
        /// (unless deactivate is off) and kept for the next Instantiate of its asset, or
        /// destroyed when destroy is on.
        /// </summary>
        public static void Release(PooledObject pooled, bool destroy = false, bool deactivate = true)
        {
            if (!pooled || pooled.IsReleased)
            {
                return;
            }

            pooled.IsReleased = true;
            foreach (IPooled hook in pooled.GetComponentsInChildren<IPooled>(true))
            {
                hook.OnRelease();
            }

            if (destroy || pooled.Asset == null)
            {
                Object.Destroy(pooled.gameObject);
                return;
            }

            if (deactivate)
            {
                pooled.gameObject.SetActive(false);
            }

            if (!pools.TryGetValue(pooled.Asset.Guid, out Stack<PooledObject> pool))
            {
                pool = new Stack<PooledObject>();
                pools[pooled.Asset.Guid] = pool;
            }
            pool.Push(pooled);
        }

        /// <summary>A released instance of the asset still alive (the scene may have destroyed others).</summary>
        private static PooledObject TakeReleased(MagicAsset asset)
        {
            if (!pools.TryGetValue(asset.Guid, out Stack<PooledObject> pool))
            {
                return null;
            }

            while (pool.Count > 0)
            {
                PooledObject pooled = pool.Pop();
                if (pooled)
                {
                    return pooled;
                }
            }
            return null;
        }

        private static GameObject LoadPrefab(MagicAsset asset)
        {
            GameObject prefab = ResourceLoader.singleton ? ResourceLoader.singleton.GetPrefab(asset) : null;
            if (!prefab)
            {
                prefab = asset.LoadAssetAsync<GameObject>().WaitForCompletion();
            }
            return prefab;
        }
    }
}
