/*
 * Destroys game objects, either at the end of the frame or at once, and does nothing for null or
 * already destroyed ones.
 */
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicGameObject
    {
        public static void Destroy(GameObject gameObject, bool immediate = false)
        {
            // The engine's bool test also treats a destroyed object as null.
            if (!gameObject)
            {
                return;
            }

            if (immediate)
            {
                Object.DestroyImmediate(gameObject);
            }
            else
            {
                Object.Destroy(gameObject);
            }
        }

        public static void DestroySelf(GameObject gameObject)
        {
            Destroy(gameObject);
        }
    }
}
