using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>
    /// Runs the actions MagicUtility delays: a hidden object, made on first use, whose Update runs each
    /// action once its time (scaled or unscaled) or its next frame has come.
    /// </summary>
    public class DelayableManager : MonoBehaviour
    {
        public class DelayableData
        {
            public Action action;
            public bool unscaledTime;
            public float endTime;
            public int afterFrame = -1;
        }

        private static DelayableManager instance;
        private readonly List<DelayableData> pending = new List<DelayableData>();

        public static DelayableData Add(DelayableData data)
        {
            if (!instance)
            {
                instance = new GameObject(nameof(DelayableManager)).AddComponent<DelayableManager>();
                DontDestroyOnLoad(instance.gameObject);
            }

            instance.pending.Add(data);
            return data;
        }

        public static void Cancel(DelayableData data)
        {
            if (instance)
            {
                instance.pending.Remove(data);
            }
        }

        private static bool IsDue(DelayableData data)
        {
            if (data.afterFrame >= 0)
            {
                return Time.frameCount > data.afterFrame;
            }

            return (data.unscaledTime ? Time.unscaledTime : Time.time) >= data.endTime;
        }

        private void Update()
        {
            foreach (var data in pending.FindAll(IsDue))
            {
                // An action run before may have cancelled this one.
                if (!pending.Remove(data))
                {
                    continue;
                }

                try
                {
                    data.action?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
