/*
 * Fades a CanvasGroup's alpha as a coroutine run on a component the caller passes in. When the
 * fade ends, it can deactivate an object and then call a callback.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicAnimation
    {
        /// <summary>
        /// Fades the group's alpha to targetAlpha over duration on the runner, then deactivates
        /// toDeactivateAtEnd and calls onEnd.
        /// </summary>
        public static Coroutine CrossFadeAlphaCanvasGroup(MonoBehaviour runner, CanvasGroup group, float targetAlpha, float duration,
            bool unscaledTime = false, GameObject toDeactivateAtEnd = null, Action onEnd = null)
        {
            // The coroutine belongs to the runner, so it stops if the runner's object is
            // deactivated or destroyed, and then the deactivation and onEnd never happen.
            return runner.StartCoroutine(CrossFade(group, targetAlpha, duration, unscaledTime, toDeactivateAtEnd, onEnd));
        }

        private static IEnumerator CrossFade(CanvasGroup group, float targetAlpha, float duration, bool unscaledTime,
            GameObject toDeactivateAtEnd, Action onEnd)
        {
            float startAlpha = group.alpha;
            // Each step adds that frame's delta. With a start of 0, a target of 1 and a duration
            // of 0.5, alpha is 0.4 after 0.2 s. A duration of zero or less skips the loop.
            for (float time = 0f; time < duration; time += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                group.alpha = Mathf.Lerp(startAlpha, targetAlpha, time / duration);
                yield return null;
            }

            // The loop stops before time reaches duration, so its last value is short of the
            // target and has to be set here.
            group.alpha = targetAlpha;
            if (toDeactivateAtEnd)
            {
                toDeactivateAtEnd.SetActive(false);
            }

            onEnd?.Invoke();
        }
    }
}
