/*
 * Singleton asset of popup dialog entries grouped in named categories. It looks entries up by
 * category and name, by name across categories, or as a random pick among same-named entries. It
 * also loads each entry's portrait sprite through Addressables into the entry itself and releases
 * it again. PopUpDialogUI loads through EffectiveLoadDialogData when opening, and entries loaded
 * with preload set are kept until UnLoadAllPreloadedData.
 */
using Magic.Helpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace DralaLia
{
    [CreateAssetMenu(menuName = "Magic/UI/Create DialogList", order = 1000)]
    [HelpURL("http://studio-wiki.example/w/page/117842913/HOW%20TO%20-%20Dialogs")]
    public class PopUpDialogList : SingletonScriptableObject<PopUpDialogList>
    {
        public PopUpDialogDataDirectory[] AllDialogCategory;

        public PopUpDialogData GetDialog(string category, string name)
        {
            // Returns the first entry with that name in the first matching category, in array
            // order, or null when none matches.
            for (int i = 0; i < AllDialogCategory.Length; i++)
            {
                if (AllDialogCategory[i].Name == category)
                {
                    for (int k = 0; k < AllDialogCategory[i].dialogGroup.Length; k++)
                    {
                        if (AllDialogCategory[i].dialogGroup[k].name == name)
                        {
                            return AllDialogCategory[i].dialogGroup[k];
                        }
                    }
                }
            }
            return null;
        }
        public List<PopUpDialogData> GetDialogs(string name)
        {
            List<PopUpDialogData> datas = new List<PopUpDialogData>();
            for (int i = 0; i < AllDialogCategory.Length; i++)
            {
                for (int k = 0; k < AllDialogCategory[i].dialogGroup.Length; k++)
                {
                    if (AllDialogCategory[i].dialogGroup[k].name == name)
                    {
                        datas.Add(AllDialogCategory[i].dialogGroup[k]);
                    }
                }
            }
            return datas;
        }
        public PopUpDialogData GetRandomDialog(string name)
        {
            // Random.Range with ints excludes its upper bound, so with three matches index is 0, 1
            // or 2, and the walk returns that match in category order. With no matches the range
            // yields 0, the walk finds nothing and null is returned.
            int index = Random.Range(0, GetDialogCount(name));
            int dialogCount = 0;
            for (int i = 0; i < AllDialogCategory.Length; i++)
            {
                for (int k = 0; k < AllDialogCategory[i].dialogGroup.Length; k++)
                {
                    if (AllDialogCategory[i].dialogGroup[k].name == name)
                    {
                        if (dialogCount == index)
                        {
                            return AllDialogCategory[i].dialogGroup[k];
                        }
                        dialogCount++;
                    }
                }
            }
            return null;
        }
        public int GetDialogCount(string name)
        {
            int count = 0;
            for (int i = 0; i < AllDialogCategory.Length; i++)
            {
                for (int k = 0; k < AllDialogCategory[i].dialogGroup.Length; k++)
                {
                    if (AllDialogCategory[i].dialogGroup[k].name == name)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public IEnumerator EffectiveLoadDialogDatas(PopUpDialogData[] datas, bool preload)
        {
            for (int i = 0; i < datas.Length; i++)
            {
                // Entries load one after another, and each waits at least a frame.
                yield return EffectiveLoadDialogData(datas[i], preload);
            }
        }

        public IEnumerator EffectiveLoadDialogData(PopUpDialogData data, bool preload = false)
        {
            // Every load waits one frame before doing anything, even when it then returns early.
            yield return null;

            // Preloaded entries and references whose asset is already loaded return at once, and
            // so does an entry with no GUID; LoadedSprite is left as it was.
            if (data.DataIsPreload || data.assetReference.Asset != null)
                yield break;

            //if no assetRef
            if (string.IsNullOrEmpty(data.assetReference.AssetGUID))
                yield break;

            AsyncOperationHandle<Sprite> handle = data.assetReference.LoadAssetAsync<Sprite>();
            yield return handle;

            if (handle.IsDone)
            {
                // Only a valid, successful handle sets LoadedSprite; a failed load leaves the
                // entry unchanged. preload marks the entry, so later loads skip it and
                // PopUpDialogUI does not release it on close.
                if (handle.IsValid() && handle.Status == AsyncOperationStatus.Succeeded)
                {
                    data.LoadedSprite = handle.Result;
                    if (preload)
                    {
                        data.DataIsPreload = true;
                    }
                }
                else
                {
                    yield break;
                }
            }
        }

        public void UnLoadAllPreloadedData()
        {
            // Releases every entry's asset, preloaded or not, and clears its sprite and flag.
            for (int i = 0; i < AllDialogCategory.Length; i++)
            {
                for (int k = 0; k < AllDialogCategory[i].dialogGroup.Length; k++)
                {
                    EffectiveUnLoadDialogData(AllDialogCategory[i].dialogGroup[k]);
                }
            }
        }

        void EffectiveUnLoadDialogData(PopUpDialogData data)
        {
            if (data.assetReference != null)
                data.assetReference.ReleaseAsset();
            data.DataIsPreload = false;
            data.LoadedSprite = null;
        }
    }
}
