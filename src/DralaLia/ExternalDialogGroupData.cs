/*
 * Standalone asset holding a group name, dialog lines and one DialogGroupData, selectable through
 * DialogGroupReference's External type.
 */
using Magic.Helpers;
using UnityEngine;

namespace DralaLia
{
    [System.Serializable]
    public class ExternalDialogGroupData : ScriptableObject
    {
        public string GroupName;

        public DialogDataOLD[] dialogLines;

        public DialogGroupData data;
    }
}
