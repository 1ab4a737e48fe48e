// Stand-in for the engine's PlayerPrefs: the device's key-value store, kept in memory for the
// life of the process (a scene reload or Host.Reset keeps it, as a device keeps its store).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static bool HasKey(string key) => strings.ContainsKey(key);

        public static string GetString(string key, string defaultValue = "") =>
            strings.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetString(string key, string value) => strings[key] = value;

        public static void DeleteAll() => strings.Clear();

        public static void Save()
        {
        }
    }
}
