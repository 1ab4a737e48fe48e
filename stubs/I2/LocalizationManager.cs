// Stand-in for the I2 localization library (I2.Loc): a small working language source read from CSV, current language and translations.
using System;
using System.Collections.Generic;
using System.Text;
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

        /// <summary>The language translations are read in; setting a language the source has re-localizes every enabled Localize.</summary>
        public static string CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                if (value == currentLanguage)
                {
                    return;
                }
                if (!languages.Contains(value))
                {
                    Debug.LogWarning("Localization: unknown language " + value);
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
        /// Adds the terms of a CSV source: a header row "Key[,Type][,Desc],Language1,Language2...", then one row a term
        /// ("Category/Term" for a term in a category). Quoted fields may hold commas, quotes ("") and line breaks.
        /// The first language loaded becomes the current one.
        /// </summary>
        public static void LoadCsv(string csvText)
        {
            List<List<string>> rows = ParseCsv(csvText);
            if (rows.Count == 0)
            {
                return;
            }

            List<string> header = rows[0];
            int[] languageOfColumn = new int[header.Count];
            for (int c = 0; c < header.Count; c++)
            {
                string name = header[c].Trim();
                bool metaColumn = c == 0 || (c <= 2 && (name.Equals("Type", StringComparison.OrdinalIgnoreCase) || name.Equals("Desc", StringComparison.OrdinalIgnoreCase)));
                languageOfColumn[c] = -1;
                if (!metaColumn && name.Length > 0)
                {
                    if (!languages.Contains(name))
                    {
                        languages.Add(name);
                    }
                    languageOfColumn[c] = languages.IndexOf(name);
                }
            }

            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                string key = row[0].Trim();
                if (key.Length == 0)
                {
                    continue;
                }

                string[] translations;
                if (!terms.TryGetValue(key, out translations))
                {
                    translations = new string[0];
                }
                if (translations.Length < languages.Count)
                {
                    Array.Resize(ref translations, languages.Count);
                }
                for (int c = 1; c < row.Count && c < header.Count; c++)
                {
                    if (languageOfColumn[c] >= 0)
                    {
                        translations[languageOfColumn[c]] = row[c];
                    }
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

        private static List<List<string>> ParseCsv(string csvText)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            string text = csvText ?? string.Empty;

            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch != '"')
                    {
                        field.Append(ch);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (ch == '"')
                {
                    quoted = true;
                }
                else if (ch == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                {
                    field.Append(ch);
                }
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            rows.RemoveAll(r => r.Count == 1 && r[0].Length == 0);
            return rows;
        }
    }
}
