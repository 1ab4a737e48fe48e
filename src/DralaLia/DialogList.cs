/*
 * Singleton asset that indexes every dialog line and dialog group in its directories by name.
 * OnValidate rebuilds both dictionaries from AllDialogData. Awake runs it when either dictionary
 * is missing, and GetDialog and GetDialogGroup run it when theirs is null, so lookups work before
 * any explicit build. A name that clashes with one already indexed is renamed in the asset data
 * itself, so every key stays unique.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace DralaLia
{
    [CreateAssetMenu(menuName = "Magic/UI/Create DialogList", order = 1000)]
    [HelpURL("http://studio-wiki.example/w/page/117842913/HOW%20TO%20-%20Dialogs")]
    public class DialogList : SingletonScriptableObject<DialogList>
    {
        public DialogDataDirectory[] AllDialogData;
        
        Dictionary<string, DialogDataOLD> dialogDictionary = null;
        public Dictionary<string, DialogDataOLD> DialogDictionary {
            get { return dialogDictionary; }
            set { dialogDictionary = value; }
        }

        Dictionary<string, DialogGroupData> dialogGroupDictionary = null;
        public Dictionary<string, DialogGroupData> DialogGroupDictionary
        {
            get { return dialogGroupDictionary; }
            set { dialogGroupDictionary = value; }
        }

        public LanguageSuffix[] allSuffix;

        public override void Awake ()
        {
            if (dialogDictionary == null || dialogGroupDictionary == null)
                OnValidate();
        }

        /// <summary>
        /// Both dictionaries are replaced, not cleared, so each call reindexes from scratch; with
        /// no directories they stay empty but non-null.
        /// </summary>
        public void OnValidate ()
        {
            dialogDictionary = new Dictionary<string, DialogDataOLD>();
            dialogGroupDictionary = new Dictionary<string, DialogGroupData>();

            if (AllDialogData != null)
            {
                GetDialogDataInDirectoryRecursive(AllDialogData, ref dialogDictionary);
                GetDialogGroupDataInDirectoryRecursive(AllDialogData, ref dialogGroupDictionary);
            }
        }
        void GetDialogDataInDirectoryRecursive (DialogDataDirectory[] directory, ref Dictionary<string, DialogDataOLD> dialogGroup)
        {
            if (directory == null || dialogGroup == null)
                return;
            // Walks the top-level directories in array order, then the lines in order, which
            // decides which entry keeps the plain name.
            for (int i = 0; i < directory.Length; i++)
            {
                var tmpDir = directory[i];
                if (tmpDir != null)
                {
                   if ( tmpDir.dialogLines != null )
                    {
                        foreach (var data in tmpDir.dialogLines)
                        {
                            if (data != null)
                            {
                                // Appends "_copy" until the key is free, changing the line's Name:
                                // three lines named Hello become Hello, Hello_copy and
                                // Hello_copy_copy.
                                while (dialogGroup.ContainsKey(data.Name))
                                    data.Name += "_copy";

                                dialogGroup.Add(data.Name, data);
                            }
                        }
                    }
                }
            }
        }
        void GetDialogGroupDataInDirectoryRecursive(DialogDataDirectory[] directory, ref Dictionary<string, DialogGroupData> dialogGroup)
        {
            if (directory == null || dialogGroup == null)
                return;
            for (int i = 0; i < directory.Length; i++)
            {
                var tmpDir = directory[i];
                if ( tmpDir != null )
                {
                    if (tmpDir.dialogGroups != null)
                    {
                        foreach (var data in tmpDir.dialogGroups)
                        {
                            // Groups with a null or empty GroupName are left out of the index;
                            // duplicates are renamed the same way as lines.
                            if (data != null && !string.IsNullOrEmpty(data.GroupName))
                            {
                                while (dialogGroup.ContainsKey(data.GroupName))
                                    data.GroupName += "_copy";

                                dialogGroup.Add(data.GroupName, data);
                            }
                        }
                    }
                }
            }
        }

        public DialogDataOLD GetDialog (string name)
        {
            // The lazy build covers calls made before Awake, or after the dictionary was set to
            // null through its property.
            if (DialogDictionary == null)
                OnValidate();

            // Unknown names return null rather than throwing.
            if (DialogDictionary.ContainsKey(name))
            {
                return DialogDictionary[name];
            }

            return null;
        }

        public DialogGroupData GetDialogGroup(string name)
        {
            if (DialogGroupDictionary == null)
                OnValidate();

            if (DialogGroupDictionary.ContainsKey(name))
            {
                return DialogGroupDictionary[name];
            }

            return null;
        }

        public string GetCurrentAudioSuffix ()
        {
            for (int i = 0; i < allSuffix.Length; i++)
            {

            }

            return "";
        }
    }
}
