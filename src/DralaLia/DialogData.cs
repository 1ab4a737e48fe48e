/*
 * Serializable dialog data: a reference that selects a dialog group either by key or by external
 * asset, a legacy dialog line with localization terms, a sound event and a portrait reference, and
 * the directories that DialogList indexes.
 */
using Magic.Helpers;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace DralaLia
{
    [Serializable]
    public class DialogGroupReference
    {
        public enum DialogGroupType
        {
              DialogList
            , External
        }
        /// <summary>
        /// Selects which of dialog or externalDialog is used.
        /// </summary>
        public DialogGroupType type;
        [DialogGroup]
        public string dialog;
        public ExternalDialogGroupData externalDialog;
    }

    [Serializable]
    public class DialogDataOLD : ISearchFilterable
    {
        public string Name;
        [I2Term]
        public string localizeId;
        [I2Term]
        public string characterName;
        [FMODUnity.EventRef]
        public string audioEvent;

        public AssetReference portraitAssetReference;

        public bool IsMatch(string searchString)
        {
            // Every space-separated token must occur in Name, ignoring case, so "forest intro"
            // matches "Intro_Forest". An empty string or double spaces give empty tokens, which
            // match any Name.
            var tokens = searchString.Split(' ');
            for (int i = 0; i < tokens.Length; i++)
            {
                if (Name.IndexOf(tokens[i], StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
    [Serializable]

    public class DialogDataDirectory : ISearchFilterable
    {
        public string Name;
        /// <summary>
        /// Keeps data serialized under the former field name dialogGroup.
        /// </summary>
        [FormerlySerializedAs("dialogGroup")]
        public DialogDataOLD[] dialogLines;
        public DialogGroupData[] dialogGroups;

        public bool IsMatch(string searchString)
        {
            var tokens = searchString.Split(' ');
            for (int i = 0; i < tokens.Length; i++)
            {
                if (Name.IndexOf(tokens[i], StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    [Serializable]
    public class LanguageSuffix
    {
        public string Name;
    }
}
