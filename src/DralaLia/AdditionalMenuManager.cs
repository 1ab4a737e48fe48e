/*
 * Opens and closes one extra menu at a time, loaded from Addressables by type.
 * EnableAdditionalMenu looks the type up in the AdditionalMenuList asset and starts a coroutine.
 * The coroutine fades the screen out, removes any previous instance, instantiates the new prefab,
 * hides the current main menu and initialises its AdditionalMenuUI before fading back in. Closing
 * runs the other way: the menu's Exit ends in DisableAdditionalMenu, which destroys the instance
 * and clears the shared state. The coroutine field doubles as a lock, and virtual hooks let
 * subclasses add steps around instantiation and teardown.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;

namespace DralaLia
{
    public class AdditionalMenuManager : SingletonNoEdit<AdditionalMenuManager>
    {
        private AdditionalMenuUI currentAdditionalMenu;
        
        private GameObject currentAdditionalMenuPrefab;
        
        /// <summary>
        /// Non-null while a load runs; EnableAdditionalMenu returns at once while it is set, so
        /// only one menu load is in flight.
        /// </summary>
        private Coroutine loadAdditionalMenuCoroutine;
        
        private AssetReference currentAssetReference;

        private string currentAdditionalBundlePath;
            
        public bool IsInAdditionalMenu { get; set; }
        public AdditionalMenuUI CurrentAdditionalMenu
        {
            get { return currentAdditionalMenu; }
        }


        public void EnableAdditionalMenu(string menuType, bool doFadeOut = true, bool doFadeIn = true, int fadeIndex = -1, System.Action toRunAfterCreation = null)
        {

            // prevent this from happening twice
            if (loadAdditionalMenuCoroutine != null)
            {
                return;
            }
            
            // The first entry whose menuType equals the given string exactly is used; an unknown
            // type, or an entry with no asset, returns without changing any state.
            AdditionalMenuList.AdditionalMenuData menuToOpen = AdditionalMenuList.Instance.menuList.FirstOrDefault(m => m.menuType == menuType);

            if (menuToOpen == null || string.IsNullOrEmpty(menuToOpen.menuAssetReference.AssetGUID))
            {
                return;
            }
            
            loadAdditionalMenuCoroutine = StartCoroutine(LoadAdditionalMenuAsync(menuToOpen.menuAssetReference, doFadeOut, doFadeIn, fadeIndex, toRunAfterCreation));
            // Set as soon as loading starts, before the prefab exists, so callers see the menu as
            // open during the fade.
            IsInAdditionalMenu = true;
        }
        
        
        IEnumerator LoadAdditionalMenuAsync(AssetReference menuAssetReference, bool doFadeOut, bool dofadeIn, int fadeIndex, Action toRunAfterCreation)
        {
            if (string.IsNullOrEmpty(menuAssetReference.AssetGUID))
            {
                IsInAdditionalMenu = false;
                yield break;
            }

            if (doFadeOut)
            {
                FadeTransitionManager.singleton.DoFadeOut(fadeIndex);
                // Waits in unscaled time, so it still passes with timeScale at zero; the extra
                // half gives the fade time to finish, e.g. a 0.4 s default fade waits 0.6 s.
                yield return new WaitForSecondsRealtime(UIParams.Instance.defaultFadeDurationTransition * 1.5f);
            }
            
            yield return BeforeInstantiatePrefabBehaviour();

            // Only one instance is kept: any earlier menu is torn down before the new one is
            // created.
            if (currentAdditionalMenuPrefab != null)
            {
                EffectiveDestroyAdditionalMenu();
            }
            
            AsyncOperationHandle<GameObject> handle = menuAssetReference.InstantiateAsync();
            yield return handle;
            
            // The main menu is hidden only once the new menu exists, so a failed load leaves it shown.
            if (MenuManager.singleton && handle.Status == AsyncOperationStatus.Succeeded)
            {
                MenuManager.singleton.HideCurrentMenu();
            }

            yield return null;

            if (handle.Status == AsyncOperationStatus.Succeeded && handle.IsDone && handle.IsValid())
            {
                yield return AfterInstantiatePrefabWithSuccesBehaviour();
            }
            else
            {
                // On failure the hook runs, the flag is cleared and the screen fades back in; the
                // coroutine ends without running the callback or calling Init.
                yield return NoBundleFoundBehaviour();
                IsInAdditionalMenu = false;
                if (dofadeIn)
                {
                    FadeTransitionManager.singleton.DoFadeIn(fadeIndex);
                }
                loadAdditionalMenuCoroutine = null;
                yield break;
            }

            currentAdditionalMenuPrefab = handle.Result;
            currentAssetReference = menuAssetReference;
            currentAdditionalMenu = currentAdditionalMenuPrefab.GetComponentInChildren<AdditionalMenuUI>();

            // The callback runs before Init, so it can configure the menu before its fade-in and
            // sound bank load start.
            if (toRunAfterCreation != null)
            {
                toRunAfterCreation();
            }

            if (currentAdditionalMenu)
            {
                currentAdditionalMenu.Init();
            }

            if (dofadeIn)
            {
                FadeTransitionManager.singleton.DoFadeIn(fadeIndex);
            }
            
            // Clearing the lock here lets the next EnableAdditionalMenu call go through.
            loadAdditionalMenuCoroutine = null;
            yield return null;
        }
        

        public void ExitCurrentAdditionalMenu()
        {
            if (!currentAdditionalMenu)
            {
                return;
            }

            // Turning off FadeOnExit makes the menu skip its own fade to black and its wait, so
            // teardown follows after about one frame.
            currentAdditionalMenu.FadeOnExit = false;
            currentAdditionalMenu.Exit();
        }

        public void DisableAdditionalMenu(bool doFadeOut = true)
        {
            DisableMenuBehaviour();

            if (doFadeOut)
            {
                FadeTransitionManager.singleton.DoFadeIn();
            }
            EffectiveDestroyAdditionalMenu();
            
            // Frees loaded assets that nothing references any more once the instance is gone.
            Resources.UnloadUnusedAssets();
        }
        

        /// <summary>
        /// Releases the Addressables instance when a reference is held, destroys the object and
        /// resets every field, so the next load starts from an empty state.
        /// </summary>
        void EffectiveDestroyAdditionalMenu()
        {
            if (currentAssetReference != null)
            {
                currentAssetReference.ReleaseInstance(currentAdditionalMenuPrefab);
            }

            if (currentAdditionalMenuPrefab)
            {
                MagicGameObject.DestroySelf(currentAdditionalMenuPrefab);
            }

            currentAdditionalMenuPrefab = null;
            currentAdditionalMenu = null;
            
            IsInAdditionalMenu = false;
            currentAssetReference = null;
        }
        
        /// <summary>
        /// Overridable hooks around instantiation; by default each one just waits a single frame.
        /// </summary>
        protected virtual IEnumerator BeforeInstantiatePrefabBehaviour()
        {
            yield return null;
        }
        protected virtual IEnumerator AfterInstantiatePrefabWithSuccesBehaviour()
        {
            yield return null;
        }
        protected virtual IEnumerator NoBundleFoundBehaviour()
        {
            yield return null;
        }
        protected virtual void DisableMenuBehaviour()
        {
        }
    }
    
}
