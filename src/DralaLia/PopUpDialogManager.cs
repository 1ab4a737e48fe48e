/*
 * Keeps a fixed pool of PopUpDialogUI instances and opens each dialog on the first one not in use,
 * either under a preset parent or at a position under popUpHandler. Each open returns the pool
 * index, which ClosePopUpDialog takes. It returns -1 when every popup is busy, since the pool
 * never grows. LoadedAssetReference gets one entry per opened dialog. PopUpDialogUI removes one
 * entry when it unloads and releases the asset only when no entry for it remains.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace DralaLia
{
    public class PopUpDialogManager : SingletonNoEdit<PopUpDialogManager>
    {
        [Tooltip("Reference to the canvas object where we gonna instantiate the popUpUI panel.")]
        public GameObject popUpHandler;


        [System.Serializable]
        public class PopUpPresetPosition
        {
            public Transform parentPosition;
            public PopUpDialogUI.PopUpAnimationType animationType;
            [Tooltip("When we pop up a new dialog, make it first in child list.")]
            public bool setNewDialogInFirstPos;
        }
        [Space]
        public PopUpPresetPosition[] presetPosition;
        public GameObject popUpDialogPrefab;
        public int preInstiatePopUpPrefabCount = 1;

        protected List<PopUpDialogUI> popUpList = new List<PopUpDialogUI>();
        protected List<AssetReference> loadedAssetReference;

        public List<AssetReference> LoadedAssetReference { get { return loadedAssetReference; } }

        public override void Awake()
        {
            base.Awake();

            // An exception while instantiating is logged and ends the loop, so popups already made
            // stay in the pool; the list below is still created.
            try
            {
                for (int i = 0; i < preInstiatePopUpPrefabCount; i++)
                {
                    var popUp = Instantiate(popUpDialogPrefab, popUpHandler.transform).GetComponent<PopUpDialogUI>();
                    popUp.gameObject.SetActive(false);
                    popUpList.Add(popUp);
                }
            }
            catch (System.Exception ex)
            {
                MagicDebug.DebugLogException(ex, gameObject);
            }
            loadedAssetReference = new List<AssetReference>(preInstiatePopUpPrefabCount);
        }

        /// <summary>
        /// Opens the popup dialog
        /// </summary>
        public virtual int OpenPopUpDialog(PopUpDialogData dialogData, int pressetPositionID, float autoCloseAfter = -1f)
        {
            for (int i = 0; i < popUpList.Count; i++)
            {
                // A popup stays Open until its unload coroutine runs after the close delay, so one
                // that is still closing is not reused.
                if (!popUpList[i].Open)
                {
                    // Assigning parent keeps the world position, so localPosition is then reset to
                    // put the popup at the preset's origin.
                    popUpList[i].transform.parent = presetPosition[pressetPositionID].parentPosition;
                    popUpList[i].transform.localPosition = Vector3.zero;
                    if (presetPosition[pressetPositionID].setNewDialogInFirstPos)
                    {
                        // The first sibling is drawn first, so the popups after it render over it.
                        popUpList[i].transform.SetAsFirstSibling();
                    }
                    popUpList[i].gameObject.SetActive(true);
                    popUpList[i].OpenDialog(dialogData, presetPosition[pressetPositionID].animationType, autoCloseAfter);

                    // Added even if the same reference is already listed, so the number of entries
                    // matches the number of popups using it.
                    loadedAssetReference.Add(dialogData.assetReference);

                    return i;
                }
            }
            return -1;
        }

        public virtual int OpenPopUpDialog(string category, string popUpName, int pressetPositionID, float autoCloseAfter = -1f)
        {
            return OpenPopUpDialog(PopUpDialogList.Instance.GetDialog(category, popUpName), pressetPositionID, autoCloseAfter);
        }

        /// <summary>
        /// Opens the popup dialog
        /// </summary>
        public virtual int OpenPopUpDialog(PopUpDialogData dialogData, Vector2 position, PopUpDialogUI.PopUpAnimationType animType = PopUpDialogUI.PopUpAnimationType.CustomPosition, float autoCloseAfter = -1f)
        {
            for (int i = 0; i < popUpList.Count; i++)
            {
                if (!popUpList[i].Open)
                {
                    // Here the popup goes under popUpHandler, and position is used as its local
                    // position.
                    popUpList[i].transform.parent = popUpHandler.transform;
                    popUpList[i].transform.localPosition = position;
                    popUpList[i].gameObject.SetActive(true);
                    popUpList[i].OpenDialog(dialogData, animType, autoCloseAfter);

                    loadedAssetReference.Add(dialogData.assetReference);

                    return i;
                }
            }
            return -1;
        }

        public virtual int OpenPopUpDialog(string category, string popUpName, Vector2 position, PopUpDialogUI.PopUpAnimationType animType = PopUpDialogUI.PopUpAnimationType.CustomPosition, float autoCloseAfter = -1f)
        {
            return OpenPopUpDialog(PopUpDialogList.Instance.GetDialog(category, popUpName), position, animType, autoCloseAfter);
        }

        public virtual void ClosePopUpDialog(int popUpIndex)
        {
            // Out-of-range indexes, including -1 from a failed open, and popups already closed are
            // ignored.
            if (popUpIndex < 0 || popUpIndex >= popUpList.Count || !popUpList[popUpIndex].Open)
                return;

            popUpList[popUpIndex].HideDialog();
        }
    }
}
