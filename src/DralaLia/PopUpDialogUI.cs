/*
 * Runs one popup dialog. OpenDialog sets the localized text, loads the portrait and fires the open
 * trigger for the chosen animation. HideDialog fires the close trigger and, after timeBeforeUnload
 * seconds, frees the popup and its asset. Open tells PopUpDialogManager whether this instance can
 * be reused, and autoClose with timeBeforeHide drive an optional timed close in Update.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Magic.Helpers;
using I2.Loc;

namespace DralaLia
{
    public class PopUpDialogUI : MonoBehaviour
    {
        public Animator animator;
        public Image portrait;
        public Localize dialogText;

        public string openFromTopTrigger;
        public string openFromDownTrigger;
        public string openCustomPositionTrigger;
        public string closeTrigger;
        
        private int openFromTopTriggerIndex;
        private int openFromDownTriggerIndex;
        private int openCustomPosTriggerIndex;
        private int closeTriggerIndex;

        public float timeBeforeUnload = 1.5f;

        protected PopUpDialogData popUpData;

        protected AssetBundle popUpAssetBundle;
        public enum PopUpAnimationType
        {
             FromTop = 0
           , FromDown = 1
           , CustomPosition = 2
        }

        public bool Open { get; set; }
        protected bool autoClose;
        protected float timeBeforeHide = 0f;

        public void Awake()
        {
            // Trigger names are hashed once here, so changing the strings after Awake has no
            // effect.
            openFromTopTriggerIndex = Animator.StringToHash(openFromTopTrigger);
            openFromDownTriggerIndex = Animator.StringToHash(openFromDownTrigger);
            openCustomPosTriggerIndex = Animator.StringToHash(openCustomPositionTrigger);
            closeTriggerIndex = Animator.StringToHash(closeTrigger);
        }
        public void Update()
        {
            if (autoClose == true)
            {
                timeBeforeHide -= Time.deltaTime;
                // HideDialog clears autoClose, so the timed close fires only once.
                if (timeBeforeHide <= 0f)
                {
                    HideDialog();
                }
            }
        }

        /// <summary>
        /// Opens the popup dialog
        /// </summary>
        public void OpenDialog(PopUpDialogData data, PopUpAnimationType animType = PopUpAnimationType.FromTop, float autoCloseAfter = -1f)
        {
            popUpData = data;
            dialogText.Term = data.localizeId;

            // The open trigger fires only after the portrait load, so the popup animates at least
            // a frame after this call, while Open is already true.
            StartCoroutine(EffectiveOpenPopUpDialog(animType));

            Open = true;

            // Zero or negative values keep the popup open until HideDialog is called.
            if (autoCloseAfter > 0f)
            {
                autoClose = true;
                timeBeforeHide = autoCloseAfter;
            }
            else
            {
                autoClose = false;
            }
        }

        /// <summary>
        /// Close the popup
        /// </summary>
        public void HideDialog()
        {
            autoClose = false;
            animator.SetTrigger(closeTriggerIndex);

            // After the close animation
            MagicUtility.RunAfter(() =>
            {
                UnloadPopUpAsset();
            }, timeBeforeUnload, false, "");
        }

        protected IEnumerator EffectiveOpenPopUpDialog(PopUpAnimationType animType)
        {
            yield return PopUpDialogList.Instance.EffectiveLoadDialogData(popUpData);
            // LoadedSprite is null when the load failed or never set it, which leaves the portrait
            // empty.
            portrait.sprite = popUpData.LoadedSprite;

            switch (animType)
            {
                case PopUpAnimationType.FromTop: animator.SetTrigger(openFromTopTriggerIndex); break;
                case PopUpAnimationType.FromDown: animator.SetTrigger(openFromDownTriggerIndex); break;
                case PopUpAnimationType.CustomPosition: animator.SetTrigger(openCustomPosTriggerIndex); break;
            }
        }

        public void UnloadPopUpAsset()
        {
            StartCoroutine(EffectiveUnloadPopUpAsset());
        }
        protected IEnumerator EffectiveUnloadPopUpAsset()
        {
            yield return null;
            Open = false;

            // Removes one entry for this reference. When two popups share a portrait, the first to
            // close leaves one entry and keeps the asset, and the second releases it unless the
            // entry was preloaded.
            PopUpDialogManager.singleton.LoadedAssetReference.Remove(popUpData.assetReference);
            if (!PopUpDialogManager.singleton.LoadedAssetReference.Contains(popUpData.assetReference) && !popUpData.DataIsPreload)
                popUpData.assetReference.ReleaseAsset();
            gameObject.SetActive(false);
        }
    }
}
