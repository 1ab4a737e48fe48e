/*
 * Passes exceptions and error messages to Unity's console log, with an optional context object
 * that the log entry points at.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Magic.Helpers
{
    public static class MagicDebug
    {
        public static void DebugLogException(Exception exception, Object context = null)
        {
            Debug.LogException(exception, context);
        }

        public static void DebugLogError(object message, Object context = null)
        {
            Debug.LogError(message, context);
        }
    }
}
