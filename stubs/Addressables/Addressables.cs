// A small replacement of the asset-loading library, written for this project: the catalog of assets by GUID that the host fills.
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, Object> catalog = new Dictionary<string, Object>();

        static Addressables()
        {
            Host.OnReset += catalog.Clear;
        }

        /// <summary>Host: makes an asset (a prefab made with Host.CreatePrefab, a sprite...) loadable under a GUID.</summary>
        public static void Register(string guid, Object asset)
        {
            catalog[guid] = asset;
        }

        internal static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(string guid)
        {
            return new AsyncOperationHandle<TObject>(new AssetOperation<TObject>(() => Find(guid) is TObject asset ? asset : default));
        }

        internal static AsyncOperationHandle<GameObject> InstantiateAsync(string guid, Transform parent, bool instantiateInWorldSpace)
        {
            return new AsyncOperationHandle<GameObject>(new AssetOperation<GameObject>(() =>
            {
                GameObject prefab = Find(guid) as GameObject;
                return prefab != null ? Object.Instantiate(prefab, parent, instantiateInWorldSpace) : null;
            }));
        }

        private static Object Find(string guid)
        {
            if (guid != null && catalog.TryGetValue(guid, out Object asset) && asset != null)
            {
                return asset;
            }
            Debug.LogError($"Addressables: no asset with GUID '{guid}' in the catalog");
            return null;
        }
    }
}
