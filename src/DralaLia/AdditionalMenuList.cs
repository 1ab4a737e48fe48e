/*
 * Asset-backed table that maps a menu type string to an Addressables reference for that menu's
 * prefab. It is read through its singleton instance whenever a menu is opened by type.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;

namespace DralaLia
{
    [CreateAssetMenu(menuName = "Magic/UI/Create Adiitional Menu List", order = 1000)]
    [HelpURL("http://studio-wiki.example/w/page/117842913/HOW%20TO%20-%20Dialogs")]
    public class AdditionalMenuList : SingletonScriptableObject<AdditionalMenuList>
    {
        [Serializable]
        public class AdditionalMenuData
        {
            public string menuType;
            public AssetReference menuAssetReference;
        }

        public AdditionalMenuData[] menuList;
    }
    
}
