/*
 * The CustomizableTouchUiManager that a scene uses: the layout (position and size of each element)
 * is kept in PlayerPrefs under saveKey, as "x;y;size" per element separated by '|'.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DralaLia
{
    public class PlayerPrefsCustomizableTouchUiManager : CustomizableTouchUiManager
    {
        public string saveKey = "CustomizableTouchUi";

        protected override List<CustomizableTouchUiSaveElement> GetElementValuesFromSave()
        {
            // Returns null, not an empty list, when nothing has been saved under saveKey.
            if (!PlayerPrefs.HasKey(saveKey))
            {
                return null;
            }

            var saveData = new List<CustomizableTouchUiSaveElement>();
            // The entries come back in the order GetElementsListToSave gave when saving, and that
            // order is their only link to the elements. An entry without three numbers makes the
            // index or float.Parse throw.
            foreach (string element in PlayerPrefs.GetString(saveKey).Split('|'))
            {
                string[] values = element.Split(';');
                saveData.Add(new CustomizableTouchUiSaveElement
                {
                    xPos = float.Parse(values[0], CultureInfo.InvariantCulture),
                    yPos = float.Parse(values[1], CultureInfo.InvariantCulture),
                    size = float.Parse(values[2], CultureInfo.InvariantCulture)
                });
            }

            return saveData;
        }

        protected override void AddCurrentValuesToSave()
        {
            var elements = new List<string>();
            foreach (var element in GetElementsListToSave())
            {
                // Written with the invariant culture, the same way GetElementValuesFromSave reads
                // it, so 1.5 is stored as "1.5" on any device locale.
                elements.Add(string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", element.xPos, element.yPos, element.size));
            }

            PlayerPrefs.SetString(saveKey, string.Join("|", elements));
            // Writes PlayerPrefs to storage at once.
            PlayerPrefs.Save();
        }
    }
}
