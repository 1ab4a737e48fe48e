/*
 * Modal popup that offers either confirm and cancel, or confirm only. A caller creates it through
 * one of the static InstantiateConfirmWindow overloads, which attach the callbacks and hide the
 * cancel button for OnlyConfirm. The caller then uses SetText to pick localized terms and the
 * backdrop opacity. A choice arrives either from UI buttons bound to ConfirmButtonDown and
 * CancelButtonDown or from Rewired commands polled in Update. Both paths run the callback, play a
 * menu sound and hide the window, which then goes back to its pool or is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using TMPro;
using I2.Loc;
using DralaLia;
using Magic.Packages.MagicLoading.Runtime.Loading;

namespace DralaLia
{
    public class ConfirmWindow : UIModule
    {
        public enum ConfirmWindowType
        {
            ConfirmAndCancel,
            OnlyConfirm
        }

        public System.Action ConfirmAction { get; set; }
        public System.Action CancelAction { get; set; }

        /// <summary>
        /// Rewired action names, checked against every player each frame.
        /// </summary>
        [Header("Input")]
        public string confirmRewiredCommand = "MenuValidate";
        public string cancelRewiredCommand = "MenuCancel";
        
        public Image background;
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI descriptionText;
        public GameObject confirmButton;
        public TextMeshProUGUI confirmButtonText;
        public GameObject cancelButton;
        public TextMeshProUGUI cancelButtonText;
        

        /// <summary>
        /// Unscaled seconds since this component started updating or was last hidden; input is
        /// ignored until the count reaches TIME_READY.
        /// </summary>
        private float timeSinceStart;
        private const float TIME_READY = 0.15f;

        /// <summary>
        /// LocalizationParamsManager on the description text, filled lazily by the property below
        /// or in Start.
        /// </summary>
        private LocalizationParamsManager descriptionLockParamMng;

        private LocalizationParamsManager DescriptionLockParamMng
        {
            get
            {
                if (descriptionLockParamMng == null && descriptionText != null)
                {
                    descriptionLockParamMng = descriptionText.gameObject.GetComponent<LocalizationParamsManager>();
                }

                return descriptionLockParamMng;
            }
        }


        private void Start()
        {
            if (descriptionLockParamMng == null && descriptionText != null)
            {
                descriptionLockParamMng = descriptionText.gameObject.GetComponent<LocalizationParamsManager>();
            }
        }

        /// <summary>
        /// Null confirm or cancel terms keep whatever term the button already has, while the title
        /// term is always applied. backgroundAlpha is on a 0–255 scale, so the default 200 gives an
        /// alpha of about 0.78 and the RGB colour is left as it was.
        /// </summary>
        public void SetText(string titleTerm, string descriptionTerm, string confirmTerm = null, string cancelTerm = null, int backgroundAlpha = 200)
        {
            Localize titleLocalize = titleText != null ? titleText.gameObject.GetComponent<Localize>() : null;
            Localize descriptionLocalize = descriptionText != null ? descriptionText.gameObject.GetComponent<Localize>() : null;
            Localize confirmLocalize = confirmButtonText != null ? confirmButtonText.gameObject.GetComponent<Localize>() : null;
            Localize cancelLocalize = cancelButtonText != null ? cancelButtonText.gameObject.GetComponent<Localize>() : null;

            if (titleLocalize != null)
            {
                titleLocalize.SetTerm(titleTerm);
            }

            if (descriptionLocalize != null)
            {
                // An empty term blanks the text and disables Localize so it cannot write a
                // translation back over it; a later call with a term enables it again.
                if (descriptionTerm == "")
                {
                    descriptionText.text = "";
                    descriptionLocalize.enabled = false;
                }
                else
                {
                    descriptionLocalize.enabled = true;
                    descriptionLocalize.SetTerm(descriptionTerm);
                }
            }

            if (confirmLocalize != null && confirmTerm != null)
            {
                confirmLocalize.SetTerm(confirmTerm);
            }

            if (cancelLocalize != null && cancelTerm != null)
            {
                cancelLocalize.SetTerm(cancelTerm);
            }

            if (background != null)
            {
                Color newBackgroundColor = background.color;
                newBackgroundColor.a = (float)backgroundAlpha / 255;
                background.color = newBackgroundColor;
            }
        }

        private void Update()
        {
            // Unscaled time keeps the delay running while the game is paused with timeScale at
            // zero.
            timeSinceStart += Time.unscaledDeltaTime;

            // For the first 0.15 s no input is read, so a press registered just as the window
            // appears does not act on it.
            if (timeSinceStart < TIME_READY)
            {
                return;
            }

            if (ReInput.isReady && ReInput.players != null && ReInput.players.AllPlayers != null)
            {
                // Players are checked in order and the first press found wins; within one player,
                // confirm is checked before cancel. The cancel command is read even when the
                // cancel button is hidden.
                for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
                {
                    if (ReInput.players.AllPlayers[i].GetButtonDown(confirmRewiredCommand))
                    {
                        ConfirmButtonDown();
                        return;

                    }
                    else if (ReInput.players.AllPlayers[i].GetButtonDown(cancelRewiredCommand))
                    {
                        CancelButtonDown();
                        return;

                    }
                }
            }
        }

        public void ConfirmButtonDown()
        {
            if (ConfirmAction != null)
            {
                // The callback runs before the sound plays and before the window is hidden and its
                // callbacks cleared.
                ConfirmAction.Invoke();
            }

            MagicAudio.SendGlobalEventOneShot(AudioEvtList.Instance.menu_validateMediumSoundEvent);
            DestroyWindow();
        }

        public void CancelButtonDown()
        {
            if (CancelAction != null)
            {
                CancelAction.Invoke();
            }

            MagicAudio.SendGlobalEventOneShot(AudioEvtList.Instance.menu_cancelMediumSoundEvent);
            DestroyWindow();
        }

        private void DestroyWindow()
        {
            HideUI(false);
            // Callbacks are cleared and the input delay restarted so that a window taken from the
            // pool again does not fire the previous caller's actions nor act on an early press.
            ConfirmAction = null;
            CancelAction = null;
            timeSinceStart = 0f;

            // When destroyAfterHide is set, nothing more is done here; otherwise a pooled window
            // goes back to PoolManager and any other window is destroyed.
            if (!destroyAfterHide)
            {
                PooledObject pooledObject = gameObject.GetComponent<PooledObject>();
                if (pooledObject)
                {
                    PoolManager.Release(pooledObject);
                }
                else
                {
                    Magic.Helpers.MagicGameObject.Destroy(gameObject);
                }
            }
        }

        /// <summary>
        /// Sets a named parameter that I2 substitutes into the translated description; does nothing
        /// when the description has no LocalizationParamsManager.
        /// </summary>
        public void SetDescriptionLockParameterValue(string paramName, string paramValue)
        {
            if (DescriptionLockParamMng)
            {
                DescriptionLockParamMng.SetParameterValue(paramName, paramValue);
            }
        }

        public static ConfirmWindow InstantiateConfirmWindow(GameObject prefab, Transform parent, 
            ConfirmWindowType confirmWindowType = ConfirmWindowType.ConfirmAndCancel,
            System.Action confirmAction = null, System.Action cancelAction = null)
        {
            // GetComponent returns null when the prefab has no ConfirmWindow; the callbacks and
            // button hiding are then skipped and null is returned.
            ConfirmWindow window = Instantiate(prefab, parent).GetComponent<ConfirmWindow>();

            if (window)
            {
                if (confirmAction != null)
                {
                    // The property is null on a new instance, so += simply assigns the callback.
                    window.ConfirmAction += confirmAction;
                }

                if (cancelAction != null)
                {
                    window.CancelAction += cancelAction;
                }
            }

            if (window && confirmWindowType == ConfirmWindowType.OnlyConfirm)
            {
                window.cancelButton.SetActive(false);
            }

            return window;
        }

        /// <summary>
        /// Instantiate the prefab with given parameters
        /// </summary>
        /// <param name="prefab">a confirmWindow loaded through an addressable asset with MagicLoading package</param>
        public static ConfirmWindow InstantiateConfirmWindow(MagicAsset prefab, Transform parent, 
            ConfirmWindowType confirmWindowType = ConfirmWindowType.ConfirmAndCancel,
            System.Action confirmAction = null, System.Action cancelAction = null)
        {
            // Goes through PoolManager, so the instance may be a reused window whose callbacks
            // were cleared on release; the first item of the returned tuple is the spawned object.
            ConfirmWindow window = PoolManager.Instantiate(prefab, parent).Item1.GetComponent<ConfirmWindow>();

            if (window)
            {
                if (confirmAction != null)
                {
                    window.ConfirmAction += confirmAction;
                }

                if (cancelAction != null)
                {
                    window.CancelAction += cancelAction;
                }
            }

            if (window)
            {
                window.cancelButton.SetActive(confirmWindowType != ConfirmWindowType.OnlyConfirm);
            }

            return window;
        }
    }
}
