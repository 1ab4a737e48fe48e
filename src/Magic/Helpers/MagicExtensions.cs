using System.Collections.Generic;
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicExtensions
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component ? component : gameObject.AddComponent<T>();
        }

        /// <summary>Contains without Linq, comparing engine objects by their own equality.</summary>
        public static bool ContainsCustom<T>(this T[] array, T item) where T : Object
        {
            foreach (T element in array)
            {
                if (element == item)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Removes the null (and destroyed) items and returns the list.</summary>
        public static List<T> RemoveNull<T>(this List<T> list)
        {
            list.RemoveAll(item => item == null || (item is Object obj && !obj));
            return list;
        }
    }
}
