using System.Collections;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Hooks that PoolManager calls on the components of a pooled instance.
    /// </summary>
    public interface IPooled
    {
        /// <summary>Once, when the instance is created for the pool (run as a coroutine).</summary>
        IEnumerator OnPrePool();

        /// <summary>Each time the instance is handed out by PoolManager.Instantiate.</summary>
        void OnInstantiate();

        /// <summary>Each time the instance is given back by PoolManager.Release.</summary>
        void OnRelease();
    }
}
