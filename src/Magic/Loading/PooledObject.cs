using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Put by PoolManager on the root of each instance it makes: the asset it came from and
    /// whether it waits in the pool.
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        public MagicAsset Asset { get; set; }

        public bool IsReleased { get; set; }
    }
}
