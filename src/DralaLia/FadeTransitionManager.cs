/*
 * Shows full-screen fade transitions: a default one made from a CanvasGroup alpha tween, and
 * custom prefab-based ones driven through CustomFadeTransition. Awake instantiates each custom
 * prefab hidden and prepares the default overlay. DoFadeOut and DoFadeIn route to DoFade, where
 * index -1 picks the default and other indexes pick a custom entry. currentTransition records the
 * last object shown, so switching styles hides the previous one. The stored coroutines let a new
 * fade stop a running default tween or out-then-in sequence.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DralaLia
{
    public class FadeTransitionManager : SingletonNoEdit<FadeTransitionManager>
    {
        [System.Serializable]
        public class FadeTransitionInfo
        {
             public string name;
             public GameObject customFadePrefab;
            public bool setNoParent;

            public CustomFadeTransition FadeTransition { get; set; }
            public void InstantiateTransition(Transform parent)
            {
                if (customFadePrefab == null)
                    return;

                GameObject go = Instantiate(customFadePrefab, setNoParent ? null : parent);
                FadeTransition = go.GetComponent<CustomFadeTransition>();
                FadeTransition.gameObject.SetActive(false);
            }
        }

        public GameObject defaultFadeTransition;
        public Transform canvasFadeTransitionfolder;
        public FadeTransitionInfo[] customFadeTransitionInfo;

        private CanvasGroup defaultTransitionGroup;
        private Coroutine defaultfadeCoroutine;
        private Coroutine defaultFadeOutInCoroutine;

        private GameObject currentTransition;

        public override void Awake()
        {
            base.Awake();

            for (int i = 0; i < customFadeTransitionInfo.Length; i++)
            {
                customFadeTransitionInfo[i].InstantiateTransition(canvasFadeTransitionfolder);
            }

            defaultTransitionGroup = defaultFadeTransition.GetComponent<CanvasGroup>();
            // The default overlay's Image takes its colour from UIParams, so UIParams.Instance
            // must be reachable at Awake.
            defaultFadeTransition.GetComponent<Image>().color = UIParams.Instance.defaultFadeColorTransition;
        }

        public void DoFadeOut(int fadeTransitionIndex = -1, Action fadeDoneCallback = null, float overrideDuration = -1f)
        {
            DoFade(true, fadeTransitionIndex, fadeDoneCallback, overrideDuration);
        }

        public void DoFadeIn(int fadeTransitionIndex = -1, Action fadeDoneCallback = null, float overrideDuration = -1f)
        {
            DoFade(false, fadeTransitionIndex, fadeDoneCallback, overrideDuration);
        }

        public void ForceHide()
        {
            if (defaultfadeCoroutine != null)
                StopCoroutine(defaultfadeCoroutine);

            if (defaultTransitionGroup)
                defaultTransitionGroup.alpha = 0f;

            if (defaultFadeTransition)
                defaultFadeTransition.SetActive(false);

            if (currentTransition)
                currentTransition.SetActive(false);
        }

        private void DoFade(bool fadeOut, int fadeTransitionIndex = -1, Action fadeDoneCallback = null, float overrideDuration = -1f)
        {
            if (defaultfadeCoroutine != null)
                StopCoroutine(defaultfadeCoroutine);

            if (fadeTransitionIndex == -1) //no transi..
            {
                if (defaultFadeOutInCoroutine != null)
                    StopCoroutine(defaultFadeOutInCoroutine);

                // When coming from a custom transition, the default overlay snaps to the opposite
                // of its target: 0 before a fade-out to 1, and 1 before a fade-in to 0. The tween
                // then covers the full range.
                if(currentTransition != null && currentTransition != defaultFadeTransition)
                {
                    currentTransition.SetActive(false);

                    if (fadeOut)
                        defaultTransitionGroup.alpha = 0f;
                    else
                        defaultTransitionGroup.alpha = 1f;

                }
                defaultFadeTransition.SetActive(true);
                // Fade-out tweens alpha to 1 (screen covered) and fade-in tweens it to 0. An
                // override of exactly -1 uses the default duration from UIParams, and only fade-in
                // passes the overlay object to the tween.
                defaultfadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, defaultTransitionGroup, fadeOut ? 1f : 0f
                    , overrideDuration == -1f ? UIParams.Instance.defaultFadeDurationTransition : overrideDuration, true, fadeOut ? null : defaultFadeTransition, fadeDoneCallback);

                currentTransition = defaultFadeTransition;
            }
            else if (fadeTransitionIndex < customFadeTransitionInfo.Length)
            {
                // Indexes at or past the array length, and entries with no instantiated
                // transition, do nothing and never invoke the callback.
                if (customFadeTransitionInfo[fadeTransitionIndex].FadeTransition)
                {
                    // Hides the previous transition, default or custom, before the chosen one is
                    // shown.
                    if (currentTransition != null && currentTransition != customFadeTransitionInfo[fadeTransitionIndex].FadeTransition.gameObject)
                    {
                        currentTransition.SetActive(false);
                    }
                    customFadeTransitionInfo[fadeTransitionIndex].FadeTransition.gameObject.SetActive(true);

                    if (fadeOut)
                    {
                        customFadeTransitionInfo[fadeTransitionIndex].FadeTransition.PlayFadeOut(fadeDoneCallback, overrideDuration);
                    }
                    else
                    {
                        customFadeTransitionInfo[fadeTransitionIndex].FadeTransition.PlayFadeIn(fadeDoneCallback, overrideDuration);
                    }
                    currentTransition = customFadeTransitionInfo[fadeTransitionIndex].FadeTransition.gameObject;
                }
            }
        }

        public void DoFadeOutThenIn(float duration = 2, int fadeTransitionIndex = -1)
        {
            if (fadeTransitionIndex == -1)
            {
                if (defaultFadeOutInCoroutine != null)
                    StopCoroutine(defaultFadeOutInCoroutine);

                // Only the default transition (index -1) is handled; other indexes do nothing. A
                // running sequence is restarted, not queued.
                defaultFadeOutInCoroutine = StartCoroutine(EffectiveDoDefaultOutThenIn(duration));
            }
        }

        private IEnumerator EffectiveDoDefaultOutThenIn(float duration)
        {
            defaultFadeTransition.SetActive(true);

            if (defaultfadeCoroutine != null)
                StopCoroutine(defaultfadeCoroutine);
            defaultfadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, defaultTransitionGroup, 1f
                    , UIParams.Instance.defaultFadeDurationTransition, true, null, null);
            // Yielding the Coroutine waits for the fade-out tween to finish before the hold
            // starts.
            yield return defaultfadeCoroutine;

            // The hold fills what the two tweens leave of duration. With duration 2 and a 0.5 s
            // default, it holds 1 s, for 2 s in all. Below twice the default it clamps to 0, so
            // the sequence runs longer than asked.
            float tmpDuration = duration - 2 * UIParams.Instance.defaultFadeDurationTransition;
            if (tmpDuration < 0)
                tmpDuration = 0;
            yield return new WaitForSeconds(tmpDuration);

            // The fade back to 0 is not awaited; the coroutine ends once the tween has started.
            defaultfadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, defaultTransitionGroup, 0f
                    , UIParams.Instance.defaultFadeDurationTransition, true, defaultFadeTransition, null);
        }
    }
}
