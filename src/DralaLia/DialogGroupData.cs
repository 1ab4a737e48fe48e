/*
 * Serializable group of dialog lines with an FMOD skip event, which editor searches can filter by
 * group name.
 */
using FMODUnity;
using Sirenix.OdinInspector;
using UnityEngine;

namespace DralaLia
{
    [System.Serializable]
    public class DialogGroupData : ISearchFilterable
    {
        public string GroupName;
        public DialogDataOLD[] dialogLines;

        [EventRef]
        public string skipAudioEvent;

        /// <summary>
        /// Every space-separated word must appear somewhere in GroupName, ignoring case: "forest
        /// intro" matches "Intro_Forest_01", but "forest cave" does not.
        /// </summary>
        public bool IsMatch(string searchString)
        {
            string[] splitString = searchString.Split(' ');
                
            for (int i = 0; i < splitString.Length; i++)
            {
                if (GroupName.IndexOf(splitString[i], System.StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
