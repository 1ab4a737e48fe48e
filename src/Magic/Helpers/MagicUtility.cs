using System;
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicUtility
    {
        /// <summary>Runs action after delay seconds of scaled (or unscaled) time; the data returned cancels it.</summary>
        public static DelayableManager.DelayableData RunAfter(Action action, float delay, bool unscaledTime = false, string name = "")
        {
            return DelayableManager.Add(new DelayableManager.DelayableData
            {
                action = action,
                unscaledTime = unscaledTime,
                endTime = (unscaledTime ? Time.unscaledTime : Time.time) + delay
            });
        }

        public static void CancelRunAfter(DelayableManager.DelayableData data)
        {
            DelayableManager.Cancel(data);
        }

        public static DelayableManager.DelayableData RunNextFrame(Action action)
        {
            return DelayableManager.Add(new DelayableManager.DelayableData { action = action, afterFrame = Time.frameCount });
        }

        /// <summary>Runs action once a fixed time step has passed.</summary>
        public static DelayableManager.DelayableData RunAfterOneFixedFrame(Action action)
        {
            return RunAfter(action, Time.fixedDeltaTime);
        }
    }
}
