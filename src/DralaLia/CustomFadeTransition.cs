/*
 * Plays one fade transition on its own object, either through an Animator state or with no
 * animation, and reports the end through a delayed callback. FadeTransitionManager activates this
 * object and then calls PlayFadeOut or PlayFadeIn on it. When enableDisableObject is set, fade-out
 * switches the object on and fade-in switches it off. Each call also starts its sound event at
 * once, attached to this object, when one is assigned.
 */
using FMODUnity;
using Magic.Helpers;
using System;
using UnityEngine;

namespace DralaLia
{
    public class CustomFadeTransition : MonoBehaviour
    {
        public bool useAnimator;
        public Animator animator;

        public bool enableDisableObject;

        public string fadeOutAnimState = "FadeOut";
        public string fadeInAnimState = "FadeIn";

        public EventReference fadeOutEventRef;
        public EventReference fadeInEventRef;

        // For the animator
        public virtual void PlayFadeOut(Action fadeDoneCallback = null, float overrideDuration = -1f)
        {
            if (enableDisableObject)
                gameObject.SetActive(true);

            if (useAnimator)
            {
                animator.Play(fadeOutAnimState);
                // Waits one fixed frame so the animator has entered the new state before the layer
                // 0 clip is read. A non-negative override wins: with a 0.75 s clip, override -1
                // waits 0.75 s and override 0 waits 0 s. With no clip playing, the wait is 0 s.
                MagicUtility.RunAfterOneFixedFrame(() =>
                {
                    var clips = animator.GetCurrentAnimatorClipInfo(0);
                    var clipLength = clips.Length > 0 ? clips[0].clip.length : 0f;
                    MagicUtility.RunAfter(fadeDoneCallback, overrideDuration >= 0f ? overrideDuration : clipLength, true, "");
                });
            }
            else
            {
                // Without an animator the callback runs after the override, and the default of -1
                // clamps to 0.
                MagicUtility.RunAfter(fadeDoneCallback, Mathf.Max(overrideDuration, 0f), true, "");
            }

            // Fade out sound.
            if (!fadeOutEventRef.IsNull)
                MagicAudio.PlayOneShotAttached(fadeOutEventRef.Guid, transform.gameObject);
        }
        public virtual void PlayFadeIn(Action fadeDoneCallback = null, float overrideDuration = -1f)
        {
            // With the animator, the object is switched off once its fade-in has played.
            if (enableDisableObject && !useAnimator)
                gameObject.SetActive(false);
            
            if (useAnimator)
            {
                animator.Play(fadeInAnimState);
                MagicUtility.RunAfterOneFixedFrame(() =>
                {
                    var clips = animator.GetCurrentAnimatorClipInfo(0);
                    var clipLength = clips.Length > 0 ? clips[0].clip.length : 0f;
                    MagicUtility.RunAfter(() =>
                    {
                        if (enableDisableObject)
                            gameObject.SetActive(false);
                        fadeDoneCallback?.Invoke();
                    }, overrideDuration >= 0f ? overrideDuration : clipLength, true, "");

                });
            }
            else
            {
                MagicUtility.RunAfter(fadeDoneCallback, Mathf.Max(overrideDuration, 0f), true, "");
            }
            // Fade in sound.
            if (!fadeInEventRef.IsNull)
                MagicAudio.PlayOneShotAttached(fadeInEventRef.Guid, transform.gameObject);
        }

    }
}
