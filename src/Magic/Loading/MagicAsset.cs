using System;
using UnityEngine.AddressableAssets;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// An addressable asset of the project, named by its GUID; ResourceLoader loads it and
    /// PoolManager makes its instances.
    /// </summary>
    [Serializable]
    public class MagicAsset : AssetReference
    {
        public MagicAsset(string guid) : base(guid)
        {
        }

        public string Guid => AssetGUID;
    }
}
