// Stand-in for the I2 localization library (I2.Loc): a small working language source read from CSV, current language and translations.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        /// <summary>Raised after the current language changes and every enabled Localize has been re-localized.</summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        private static readonly List<string> languages = new List<string>();
        private static readonly Dictionary<string, string[]> terms = new Dictionary<string, string[]>();
        private static readonly List<Localize> enabledLocalizes = new List<Localize>();
        private static string currentLanguage = string.Empty;

        static LocalizationManager()
        {
            Host.OnReset += Clear;
        }

        /// <summary>The language translations are read in; setting it re-localizes every enabled Localize.</summary>
        public static string CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                if (value == currentLanguage)
                {
                    return;
                }
                currentLanguage = value;
                LocalizeAll();
                if (OnLocalizeEvent != null)
                {
                    OnLocalizeEvent();
                }
            }
        }

        /// <summary>
        /// Adds the terms of a CSV source: a header row "Key,Language1,Language2...", then one comma-separated
        /// row a term ("Category/Term" for a term in a category). The first language loaded becomes the current one.
        /// </summary>
        public static void LoadCsv(string csvText)
        {
            string[] rows = csvText.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            string[] header = rows[0].Split(',');
            for (int c = 1; c < header.Length; c++)
            {
                if (!languages.Contains(header[c]))
                {
                    languages.Add(header[c]);
                }
            }

            for (int r = 1; r < rows.Length; r++)
            {
                string[] row = rows[r].Split(',');
                string key = row[0];

                string[] translations;
                if (!terms.TryGetValue(key, out translations))
                {
                    translations = new string[0];
                }
                if (translations.Length < languages.Count)
                {
                    Array.Resize(ref translations, languages.Count);
                }
                for (int c = 1; c < row.Length && c < header.Length; c++)
                {
                    translations[languages.IndexOf(header[c])] = row[c];
                }
                terms[key] = translations;
            }

            if (string.IsNullOrEmpty(currentLanguage) && languages.Count > 0)
            {
                currentLanguage = languages[0];
            }
            LocalizeAll();
        }

        /// <summary>The translation of the term in the current language, or null when the term or its translation is missing.</summary>
        public static string GetTermTranslation(string Term)
        {
            string translation;
            TryGetTranslation(Term, out translation);
            return translation;
        }

        public static bool TryGetTranslation(string Term, out string Translation)
        {
            Translation = null;
            string[] translations;
            int language = languages.IndexOf(currentLanguage);
            if (Term == null || language < 0 || !terms.TryGetValue(Term, out translations) || language >= translations.Length)
            {
                return false;
            }
            Translation = string.IsNullOrEmpty(translations[language]) ? null : translations[language];
            return Translation != null;
        }

        internal static void Register(Localize localize)
        {
            if (!enabledLocalizes.Contains(localize))
            {
                enabledLocalizes.Add(localize);
            }
        }

        internal static void Unregister(Localize localize)
        {
            enabledLocalizes.Remove(localize);
        }

        private static void LocalizeAll()
        {
            foreach (Localize localize in enabledLocalizes.ToArray())
            {
                if (localize)
                {
                    localize.OnLocalize();
                }
            }
        }

        private static void Clear()
        {
            languages.Clear();
            terms.Clear();
            enabledLocalizes.Clear();
            currentLanguage = string.Empty;
            OnLocalizeEvent = null;
        }
    }
}
