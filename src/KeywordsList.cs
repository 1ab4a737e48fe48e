/*
 * Singleton asset listing keyword definitions. Each entry carries localization terms, a tooltip
 * flag and styling options for color, bold, icon and no-break wrapping. Text processing finds
 * entries by name through GetKeywordInfo, and IsMatch serves the search filter interface.
 */
using Magic.Helpers;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu (menuName = "Magic/Gameplay/Tags/RandomListTags")]
public class KeywordsList : SingletonScriptableObject<KeywordsList>
{
    [Serializable]
    public class KeywordInfo : ISearchFilterable
    {
        public string keywordName = "No Name";
        public bool useNoBreakSpace = true;

        [I2Term]
        public string keywordTitleTerm;
        [I2Term]
        public string keywordDescTerm;

        public bool hasTooltip;
        public bool useSpecialTextColor;
        public bool useBold;
        public bool useIcon;

        public Color textColor = Color.white;

        public string iconName = "";
        public bool useIconColor;
        public Color iconColor = Color.white;

        public bool IsMatch(string searchString)
        {
            // Every space-separated term must occur somewhere in keywordName, ignoring case and
            // order, e.g. "bu fi" matches "Fire Burst". An empty search, or doubled spaces, give
            // empty terms that IndexOf finds at 0, so they match.
            var terms = searchString.Split(' ');
            for (int i = 0; i < terms.Length; i++)
            {
                if (keywordName.IndexOf(terms[i], StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public List<KeywordInfo> keywordsList;

    public KeywordInfo GetKeywordInfo(string keywordName)
    {
        if (string.IsNullOrEmpty(keywordName))
            return null;

        // Linear, case-insensitive scan. If names repeat, the first entry wins.
        for (int i = 0; i < keywordsList.Count; i++)
        {
            if (string.Equals(keywordsList[i].keywordName, keywordName, StringComparison.OrdinalIgnoreCase))
            {
                return keywordsList[i];
            }
        }

        return null;
    }
}
