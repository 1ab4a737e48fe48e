/*
 * Keeps a list of registered UIModule instances and finds them by name, or by name and exact
 * runtime type, to show or hide them. On Awake it instantiates each entry of
 * preInstantiateModuleList under the manager's transform, or at the root when setWithNoParent is
 * set, either straight from a prefab or through an asset load. Asset loads go through
 * InstantiateUIModuleHandle, a yield instruction that waits for the loader, instantiates through
 * PoolManager and then reports itself finished so the waiting coroutine can read the module.
 * Modules created here are left inactive; modules add themselves to the list through
 * RegisterModule.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DralaLia
{
    public class UIModuleManager : SingletonNoEdit<UIModuleManager>
    {
        [System.Serializable]
        public class UIModuleInfo
        {
            public enum ModuleLoadType
            {
                FromPrefab,
                FromAssetBundle,
            }
            public ModuleLoadType loadingType = ModuleLoadType.FromPrefab;
            public GameObject prefab;
            public MagicAsset uiAssetReference;
            public bool setWithNoParent = false;
            /// <summary>
            /// Set at once for prefabs, but only after the asynchronous load for asset entries, and
            /// it stays null if that load yields no module.
            /// </summary>
            public UIModule Module { get; set; }
            /// <summary>
            /// Returns an empty string until Module is available.
            /// </summary>
            public string ModuleName
            {
                get
                {
                    if(Module != null)
                    {
                        return Module.ModuleName;
                    }
                    else
                    {
                        return "";
                    }
                }
            }

            public void InstantiateModule(Transform parent)
            {
                switch(loadingType)
                {
                    case ModuleLoadType.FromPrefab:
                        // The prefab's root must carry the UIModule component, because Module is
                        // read from the root and dereferenced immediately.
                        var go = Object.Instantiate(prefab, setWithNoParent ? null : parent);
                        Module = go.GetComponent<UIModule>();
                        Module.gameObject.SetActive(false);
                        break;
                    case ModuleLoadType.FromAssetBundle:
                        // Runs on the manager, so Module is assigned in a later frame and not by
                        // the time this method returns.
                        UIModuleManager.singleton.StartCoroutine(EffectiveLoadModuleBundle(setWithNoParent ? null : parent));
                        break;
                }
            }

            private Coroutine loadModuleAssetReferenceCoroutine;

            private IEnumerator EffectiveLoadModuleBundle(Transform parent)
            {
                var handle = new InstantiateUIModuleHandle(uiAssetReference, parent, false);
                yield return handle;
                Module = handle.InstantiatedModule;
            }
        }

        /// <summary>
        /// Holds no duplicates; entries of destroyed modules compare equal to null and are skipped
        /// by the lookups.
        /// </summary>
        private List<UIModule> registeredUIModule = new List<UIModule>();

        public UIModuleInfo[] preInstantiateModuleList;

        public override void Awake()
        {
            base.Awake();
            InitPreInstantiateModule();
        }

        private void InitPreInstantiateModule()
        {
            for(int i = 0; i < preInstantiateModuleList.Length; i++)
            {
                preInstantiateModuleList[i].InstantiateModule(transform);
            }
        }

        /// <summary>
        /// Duplicate registrations are ignored, so modules can call this from Awake, Start and
        /// OnInstantiate without harm.
        /// </summary>
        public void RegisterModule(UIModule module)
        {
            if(!registeredUIModule.Contains(module))
            {
                registeredUIModule.Add(module);
            }
        }

        public void UnRegisterModule(UIModule module)
        {
            if(registeredUIModule.Contains(module))
            {
                registeredUIModule.Remove(module);
            }
        }

        /// <summary>
        /// Returns the earliest registered match, so with two modules sharing a name the first to
        /// register wins; returns null when none matches.
        /// </summary>
        public UIModule GetModule(string moduleName)
        {
            for(int i = 0; i < registeredUIModule.Count; i++)
            {
                if(registeredUIModule[i] != null && registeredUIModule[i].ModuleName == moduleName)
                {
                    return registeredUIModule[i];
                }
            }
            return null;
        }

        public UIModule GetModule(string moduleName, System.Type type)
        {
            for(int i = 0; i < registeredUIModule.Count; i++)
            {
                // Compares the exact type, so a subclass of the requested type does not match.
                if(registeredUIModule[i] != null && registeredUIModule[i].ModuleName == moduleName && registeredUIModule[i].GetType() == type)
                {
                    return registeredUIModule[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing when no registered module has that name.
        /// </summary>
        public void DisplayModule(string moduleName, bool instant)
        {
            UIModule module = GetModule(moduleName);
            if(module == null)
            {
                return;
            }
            module.DisplayUI(instant);
        }

        public void HideModule(string moduleName, bool instant)
        {
            UIModule module = GetModule(moduleName);
            if(module == null)
            {
                return;
            }
            module.HideUI(instant);
        }
        public class InstantiateUIModuleHandle : CustomYieldInstruction
        {
            private UIModule uiModule = null;
            private MagicAsset currentlyLoading;
            /// <summary>
            /// Starts true, so a handle whose constructor bails out because no manager exists
            /// finishes at once with a null module.
            /// </summary>
            private bool LoadingEnd { get; set; } = true;
            public UIModule InstantiatedModule => uiModule;
            public override bool keepWaiting => !LoadingEnd;

            public InstantiateUIModuleHandle(MagicAsset uiAssetReference,
                Transform parent, bool force = false)
            {
                if (!UIModuleManager.singleton)
                {
                    LoadingEnd = true;
                    return;
                }
                // The coroutine runs synchronously up to its first real yield, so LoadingEnd is
                // already false when the constructor returns and a caller's yield on this handle
                // waits.
                MagicLibCoroutineHandler.singleton.StartCoroutine(
                    InstantiateModule(uiAssetReference, parent, force));
            }

            private void FinishedLoad(Transform parent)
            {
                if (currentlyLoading != null)
                {
                    // Item1 is the instantiated root, which is deactivated before the UIModule is
                    // looked up in it, including in inactive children.
                    var instanciatedModule = PoolManager.Instantiate(currentlyLoading, parent);
                    if (instanciatedModule.Item1)
                    {
                        instanciatedModule.Item1.SetActive(false);
                        uiModule = instanciatedModule.Item1.GetComponentInChildren<UIModule>(true);
                        if (!uiModule)
                        {
                            instanciatedModule.Item1.SetActive(false);
                            LoadingEnd = true;
                            return;
                        }

                        uiModule.PrefabRoot = instanciatedModule.Item1;
                        uiModule.MyAssetReference = currentlyLoading;
                        uiModule.gameObject.SetActive(false);
                    }
                }

                // Also reached when no asset was instantiated, so waiters finish with
                // InstantiatedModule null.
                LoadingEnd = true;
            }

            private IEnumerator InstantiateModule(MagicAsset uiAssetReference, Transform parent,
                bool force = false)
            {
                // LoadingEnd is still true on the first run, so this loop falls through at once.
                while (keepWaiting)
                    yield return null;

                LoadingEnd = false;

                currentlyLoading = uiAssetReference;
                // An empty Guid ends the load immediately with no module.
                if (string.IsNullOrEmpty(uiAssetReference.Guid))
                {
                    LoadingEnd = true;
                    yield break;
                }

                // Waits until the load scheduler is ready, a ResourceLoader exists and no unload
                // is in progress.
                while (!LoadSchedulerNotifier.IsReady || !ResourceLoader.singleton ||
                       LoadSchedulerNotifier.isUnloading)
                    yield return null;


                ResourceLoader.singleton.LoadSingle(uiAssetReference, force, () => FinishedLoad(parent),
                    true);
                // Keeps the coroutine alive until the FinishedLoad callback sets LoadingEnd.
                while (keepWaiting)
                    yield return null;
            }
        }
    }
}
