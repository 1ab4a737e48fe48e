/*
 * Serializable popup dialog entries and their named directories: each entry pairs a localization
 * term with a portrait AssetReference and a sound name, and carries the runtime sprite and preload
 * flag that PopUpDialogList sets.
 */
using Magic.Helpers;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace DralaLia
{
    [Serializable]
    public class PopUpDialogData
    {
        public string name;

        [I2Term]
        public string localizeId;

        [Tooltip("Portrait texture AssetReference")]
        public AssetReference assetReference;
        [Tooltip("Name of the sound to play when open PopUp in Bundle")]
        public string popUpSoundName;

        //Loaded Texture
        public Sprite LoadedSprite { get; set; }
        public bool DataIsPreload { get; set; }
    }

    [System.Serializable]
    public class PopUpDialogDataDirectory
    {
        public string Name;
        public PopUpDialogData[] dialogGroup;
    }
}
