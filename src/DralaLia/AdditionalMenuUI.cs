/*
 * Base behaviour for a menu instance created by AdditionalMenuManager. Init runs once after
 * instantiation; it fades the menu's CanvasGroup from 0 to 1 and loads an optional sound bank as a
 * child. Exit fades the group back to 0, then, after an optional full-screen fade, asks the
 * manager on the next frame to disable and destroy the menu.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections;
using Magic.Helpers;

namespace DralaLia
{
    /// <summary>
    /// Handle Input, enabling, disabling menu and changes menu type
    /// </summary>
    public class AdditionalMenuUI : MonoBehaviour
    {
        [Tooltip("Main menu UI folder that contains a CanvasGroup (for fade) *optional*")]
        public GameObject menuGameObject;

        [Tooltip("Fade Out/In on UI menu when we open/close it")]
        public bool fadeMenu;

        [Tooltip("Do a default fade to black transition when we close the menu.")]
        public bool fadeOnExit = true;

        /// <summary>
        /// Seconds used by both the opening and the closing CanvasGroup fade.
        /// </summary>
        public float fadeDuration = 0.5f;

        public AssetReference soundBankAssetReference;
        
        
        
        protected bool menuDisable;

        protected Coroutine menuFadeInCoroutine;

        protected Coroutine menuFadeOutCoroutine;
        
        
        private GameObject soundBankObject;
        
        private CanvasGroup menuGroup;

        public bool FadeOnExit { set => fadeOnExit = value; }

        /// <summary>
        /// Caches the CanvasGroup on menuGameObject on first use; the getter returns -1 when there
        /// is none, while the setter requires one to exist.
        /// </summary>
        private float menuAlpha
        {
            get
            {
                if (menuGroup == null)
                {
                    menuGroup = menuGameObject.GetComponent<CanvasGroup>();
                }

                if (menuGroup == null)
                {
                    return -1f;
                }

                return menuGroup.alpha;
            }
            set
            {
                if (menuGroup == null)
                {
                    menuGroup = menuGameObject.GetComponent<CanvasGroup>();
                }
                
                menuGroup.alpha = value;
            }
        }
        
        public virtual void Init()
        {
            if (menuGameObject && fadeMenu)
            {
                menuAlpha = 0;
                // Alpha is forced to 0 first, so the fade always starts from fully transparent.
                menuFadeInCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, menuGroup, 1, fadeDuration, true);
            }

            StartCoroutine(InstantiateSoundBank());

        }
        public virtual void Exit()
        {
            // The coroutine check keeps repeated Exit calls from starting a second closing fade.
            if (menuGameObject && menuFadeOutCoroutine == null && fadeMenu)
            {
                menuFadeOutCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, menuGroup, 0, fadeDuration, true);
            }

            StartCoroutine(EffectiveExit());
        }

        public virtual IEnumerator EffectiveExit()
        {
            if (fadeOnExit)
            {
                menuDisable = true;
                FadeTransitionManager.singleton.DoFadeOut();
                // The unscaled wait matches the default transition length, so the screen is fully
                // black before the menu is removed.
                yield return new WaitForSecondsRealtime(UIParams.Instance.defaultFadeDurationTransition);
            }
            else
            {
                yield return null;
            }

            // Disabling is deferred by a frame because DisableAdditionalMenu destroys the menu
            // object that this component belongs to.
            MagicUtility.RunNextFrame(() =>
            {
                AdditionalMenuManager.singleton.DisableAdditionalMenu();
            });
        }


        private IEnumerator InstantiateSoundBank()
        {
            if (string.IsNullOrEmpty(soundBankAssetReference.AssetGUID))
            {
                yield break;
            }

            // Parenting the bank to this transform ties its lifetime to the menu object.
            AsyncOperationHandle<GameObject> handle = soundBankAssetReference.InstantiateAsync(transform);
            yield return handle;

            if (handle.Status == AsyncOperationStatus.Succeeded && handle.IsDone && handle.IsValid())
            {
                soundBankObject = handle.Result;
            }
            else
            {
                yield break;
            }
        }

        
        /// <summary>
        /// Waits one second of unscaled time, then releases the sound bank instance if one was
        /// loaded.
        /// </summary>
        private IEnumerator UnloadSoundBundle()
        {
            yield return new WaitForSecondsRealtime(1f);
            if (soundBankObject != null)
            {
                soundBankAssetReference.ReleaseInstance(soundBankObject);
            }
        }
        

    }
}
