/*
 * Shows and hides a UI panel by switching a CanvasGroup and an optional Canvas on or off, either
 * at once or through an alpha fade or an Animator state. While hidden, the panel is detached to
 * the scene root: DisableCanvasGroup records its parent and RectTransform layout in oldParent and
 * oldInfo, and EnableCanvasGroup reattaches it and writes that layout back. A hide with a
 * transition schedules AfterHideAction through MagicUtility.RunAfter, which finishes the hide by
 * deactivating or destroying the object. Any later DisplayUI, HideUI or OnRelease cancels that
 * pending callback first. Awake, Start, OnInstantiate and OnPrePool register the module with
 * UIModuleManager when registerModule is set, and OnDestroy and OnRelease unregister it.
 */
using System;
using System.Collections;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace DralaLia
{
    public class UIModule : MonoBehaviour, IUiElement, IPooled
    {
        public enum FadeType
        {
            Fade,
            Animation
        }

        public string moduleName;
        /// <summary>
        /// Only takes effect when registerModule is also true, because OnRelease checks both flags.
        /// </summary>
        public bool unregisterOnRelease = true;
        [Tooltip("Register module to UI Module Manager")]
        public bool registerModule = false;
        /// <summary>
        /// When false, Awake and OnInstantiate hide the panel by turning off raycasts and the
        /// canvas and detaching it, but they leave alpha as authored.
        /// </summary>
        public bool setAsDisplayedByDefault = false;
        public FadeType fadeType = FadeType.Fade;
        public Animator fadeAnimator = null;
        /// <summary>
        /// For FadeType.Fade this is both the fade length and the delay before AfterHideAction
        /// runs.
        /// </summary>
        public float displayFadeDuration = .5f;
        public string fadeDisplayAnimName = "Display";
        public string fadeHideAnimName = "Hide";
        [Tooltip("Destroy and release prefab after we hide it")]
        public bool destroyAfterHide = false;
        public bool disableAfterHide = true;
        public bool shouldAutoAddCanvas = true;
        [Tooltip("Time after object deactivation which destroy/disable it")]
        [FormerlySerializedAs("destroyAfterTime")]
        public float destroyDisableAfterTime = 0.2f;
        public bool useUnscaleTime;
        public bool overrideScaleOnEnabled = false;
        /// <summary>
        /// When overrideScaleOnEnabled is set, SetInfo stores this scale instead of the current
        /// one, so the next restore in EnableCanvasGroup applies it.
        /// </summary>
        public Vector3 overridedScaleOnEnable = Vector3.one;
        /// <summary>
        /// Filled in by InstantiateUIModuleHandle when the module comes from an asset load.
        /// </summary>
        public MagicAsset MyAssetReference { get; set; }

        protected CanvasGroup canvasGroup;
        protected Canvas canvas;
        /// <summary>
        /// Holds the running fade-in or fade-out; it is started on
        /// MagicLibCoroutineHandler.singleton, so it must also be stopped through that handler.
        /// </summary>
        private Coroutine fadeInCoroutine;
        /// <summary>
        /// Pending deferred hide; non-null only between HideWithTransition and AfterHideAction or a
        /// cancel.
        /// </summary>
        private DelayableManager.DelayableData afterHideCallback = null;
        public Action OnDisplay = null;
        public Action OnHide = null;
        private bool isDisplay = false;
        private Transform oldParent;
        /// <summary>
        /// Null when the transform is not a RectTransform; SetOldParentInfo and
        /// SetRectInfoFromOldParent check it before SetInfo and SetRectFromInfo dereference it.
        /// </summary>
        private RectTransform me;

        public string ModuleName => moduleName;

        /// <summary>
        /// Root go if it's create by load/pool
        /// </summary>
        public GameObject PrefabRoot { get; set; }

        public bool IsDisplay => isDisplay;

        /// <summary>
        /// Creates the CanvasGroup on first access, so callers never see null while the object
        /// exists.
        /// </summary>
        public CanvasGroup CanvasGroup
        {
            get
            {
                if (!canvasGroup)
                {
                    canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
                }

                return canvasGroup;
            }
        }

        /// <summary>
        /// Snapshot of every RectTransform layout value needed to put the panel back exactly where
        /// it was.
        /// </summary>
        public class RectTransformInfo
        {
            public Vector2 anchoredPosition;
            public Vector2 anchorMax;
            public Vector2 anchorMin;
            public Vector3 localPosition;
            public Vector3 localScale;
            public Vector2 pivot;
            public Vector2 sizeDelta;
            public Vector2 offsetMax;
            public Vector2 offsetMin;
        }

        private RectTransformInfo oldInfo = new();
        /// <summary>
        /// Filled by SetInitInfo during OnPrePool and left for subclasses to read.
        /// </summary>
        protected RectTransformInfo initInfo = new();
        /// <summary>
        /// Turned false in OnDestroy so CheckLinks, DisableCanvasGroup and a late AfterHideAction
        /// do nothing on a destroyed module.
        /// </summary>
        private bool active;

        public virtual void Awake()
        {
            // Must be set before CheckLinks, which returns early while active is false.
            active = true;

            CheckLinks();
            if (!setAsDisplayedByDefault)
            {
                DisableCanvasGroup(false);
            }

            RegisterifNeeded();
        }

        private void CheckLinks()
        {
            try
            {
                // The `!this` test uses Unity's overloaded equality, which is true for a destroyed
                // component.
                if (!active || !this || !gameObject)
                {
                    return;
                }

                if (!canvasGroup)
                {
                    canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
                }

                if (shouldAutoAddCanvas && !canvas)
                {
                    canvas = gameObject.GetOrAddComponent<Canvas>();
                }

                if (me == null)
                {
                    me = transform as RectTransform;
                }

                if (oldInfo == null)
                {
                    oldInfo = new RectTransformInfo();
                }

                // The first time a parent is found, the layout under it is snapshotted too, so
                // oldInfo is filled before the first detach. A root object keeps oldParent null
                // and repeats this check on each call.
                if (oldParent == null)
                {
                    oldParent = transform.parent;
                    SetOldParentInfo();
                }
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }
        }

        /// <summary>
        /// changeAlpha false keeps the current alpha, for hiding before any fade or after a
        /// fade-out has already reached zero.
        /// </summary>
        protected void DisableCanvasGroup(bool changeAlpha = true)
        {
            try
            {
                if (!active)
                {
                    return;
                }

                CheckLinks();

                if (CanvasGroup != null)
                {
                    if (changeAlpha)
                    {
                        CanvasGroup.alpha = 0;
                    }

                    CanvasGroup.blocksRaycasts = false;
                }

                if (canvas)
                {
                    canvas.enabled = false;
                }

                // Only overwrites the remembered parent when attached, so a second hide while
                // already at the root keeps the earlier parent instead of forgetting it.
                if (transform.parent != null)
                {
                    oldParent = transform.parent;
                }

                // SetNoParent snapshots the layout before detaching; swapping the order would
                // record the layout at the root.
                SetNoParent();
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }
        }

        private void SetNoParent()
        {
            SetOldParentInfo();
            transform.SetParent(null, false);
        }

        protected bool IsCanvasGroupEnabled()
        {
            // Both conditions are needed: a fully transparent group or one that ignores raycasts
            // counts as disabled.
            return CanvasGroup.alpha > 0 && CanvasGroup.blocksRaycasts;
        }

        protected void EnableCanvasGroup(bool changeAlpha = true)
        {
            try
            {
                CheckLinks();
                if (CanvasGroup != null)
                {
                    if (changeAlpha)
                    {
                        CanvasGroup.alpha = 1;
                    }

                    CanvasGroup.blocksRaycasts = true;
                }

                if (canvas)
                {
                    canvas.enabled = true;
                }

                // Reattaches only when a parent was remembered and differs from the current one,
                // then applies the snapshot taken just before detaching.
                if (oldParent && transform.parent != oldParent)
                {
                    transform.SetParent(oldParent, false);
                    SetRectInfoFromOldParent();
                }
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }
        }

        protected void SetOldParentInfo()
        {
            if (oldInfo != null && me != null)
            {
                SetInfo(oldInfo);
            }
        }

        /// <summary>
        /// Allocates a new object each time, so any earlier reference to initInfo keeps its old
        /// values.
        /// </summary>
        protected void SetInitInfo()
        {
            initInfo = new RectTransformInfo();

            me = transform as RectTransform;
            if (me != null)
            {
                SetInfo(initInfo);
            }
        }

        protected void SetInfo(RectTransformInfo info)
        {
            info.anchoredPosition = me.anchoredPosition;
            info.offsetMax = me.offsetMax;
            info.offsetMin = me.offsetMin;

            info.anchorMax = me.anchorMax;
            info.anchorMin = me.anchorMin;

            info.localPosition = me.localPosition;
            info.localScale = overrideScaleOnEnabled ? overridedScaleOnEnable : me.localScale;

            info.pivot = me.pivot;

            info.sizeDelta = me.sizeDelta;
        }

        protected void SetRectInfoFromOldParent()
        {
            if (oldInfo != null && me != null)
            {
                SetRectFromInfo(oldInfo);
            }
        }

        /// <summary>
        /// Offsets are written last; Unity derives them from anchors, anchoredPosition, sizeDelta
        /// and pivot, so the stored offsets decide the final rect.
        /// </summary>
        protected void SetRectFromInfo(RectTransformInfo info)
        {
            me.anchoredPosition = info.anchoredPosition;
            me.anchorMax = info.anchorMax;
            me.anchorMin = info.anchorMin;

            me.localPosition = info.localPosition;
            me.localScale = info.localScale;

            me.pivot = info.pivot;

            me.sizeDelta = info.sizeDelta;

            me.offsetMax = info.offsetMax;
            me.offsetMin = info.offsetMin;
        }

        /// <summary>
        /// Registers again in case the manager did not exist yet during Awake; RegisterModule
        /// ignores duplicates.
        /// </summary>
        public virtual void Start()
        {
            RegisterifNeeded();
        }

        protected virtual void OnDestroy()
        {
            active = false;
            if (registerModule && UIModuleManager.singleton)
            {
                UIModuleManager.singleton.UnRegisterModule(this);
            }
        }

        private void RegisterifNeeded()
        {
            if (registerModule && UIModuleManager.singleton)
            {
                UIModuleManager.singleton.RegisterModule(this);
            }
        }

        /// <summary>
        /// Activates the object first so that the canvas group can be enabled and a fade coroutine
        /// can run on it.
        /// </summary>
        public virtual void DisplayUI(bool instant = true)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if (instant)
            {
                EnableCanvasGroup();
                if (fadeInCoroutine != null)
                {
                    MagicLibCoroutineHandler.singleton.StopCoroutine(fadeInCoroutine);
                    fadeInCoroutine = null;
                }
            }
            else
            {
                // Animation enables the group at full alpha here, before DisplayWithTrantion
                // enables it again without touching alpha.
                if (fadeType == FadeType.Animation)
                {
                    EnableCanvasGroup();
                }

                DisplayWithTrantion();
            }

            OnDisplay?.Invoke();

            isDisplay = true;
            // Cancels a pending deferred hide, so a fade-out still in progress cannot later
            // deactivate the panel that was just shown.
            if (afterHideCallback != null)
            {
                MagicUtility.CancelRunAfter(afterHideCallback);
                afterHideCallback = null;
            }
        }

        /// <summary>
        /// OnHide fires and isDisplay turns false at once in both modes, even though a transition
        /// finishes later.
        /// </summary>
        public virtual void HideUI(bool instant = true)
        {
            if (afterHideCallback != null)
            {
                MagicUtility.CancelRunAfter(afterHideCallback);
                afterHideCallback = null;
            }

            if (instant)
            {
                // The instant path sets alpha to 0, detaches, optionally deactivates, stops any
                // fade and optionally destroys, all in this call.
                DisableCanvasGroup();
                try
                {
                    if (disableAfterHide && gameObject)
                    {
                        gameObject.SetActive(false);
                    }
                }
                catch (Exception e)
                {
                    MagicDebug.DebugLogException(e);
                }

                try
                {
                    if (fadeInCoroutine != null)
                    {
                        MagicLibCoroutineHandler.singleton.StopCoroutine(fadeInCoroutine);
                        fadeInCoroutine = null;
                    }
                }
                catch (Exception e)
                {
                    MagicDebug.DebugLogException(e);
                }

                if (destroyAfterHide)
                {
                    DestroyModule();
                }
            }
            else
            {
                HideWithTransition();
            }

            try
            {
                OnHide?.Invoke();
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }

            isDisplay = false;
        }

        /// <summary>
        /// PrefabRoot defaults to this object; if it carries a PooledObject it goes back to the
        /// pool, otherwise it is destroyed.
        /// </summary>
        protected void DestroyModule()
        {
            try
            {
                if (PrefabRoot == null)
                {
                    PrefabRoot = gameObject;
                }

                var pooled = PrefabRoot.GetComponent<PooledObject>();
                if (pooled)
                {
                    PoolManager.Release(pooled, false, true);
                }
                else
                {
                    MagicGameObject.DestroySelf(PrefabRoot);
                }
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }
        }

        /// <summary>
        /// Fade enables the group without resetting alpha, so the fade toward 1 over
        /// displayFadeDuration starts from the current alpha, for instance from 0.4 if a fade-out
        /// was interrupted.
        /// </summary>
        protected virtual void DisplayWithTrantion()
        {
            switch (fadeType)
            {
                case FadeType.Fade:
                    EnableCanvasGroup(false);
                    if (fadeInCoroutine != null)
                    {
                        MagicLibCoroutineHandler.singleton.StopCoroutine(fadeInCoroutine);
                    }

                    fadeInCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(MagicLibCoroutineHandler.singleton,
                        CanvasGroup,
                        1,
                        displayFadeDuration,
                        useUnscaleTime);
                    break;
                case FadeType.Animation:
                    EnableCanvasGroup(false);
                    fadeAnimator.Play(fadeDisplayAnimName);
                    break;
            }
        }

        /// <summary>
        /// An object that is inactive in the hierarchy gets no transition and no deferred hide;
        /// HideUI still fires OnHide and clears isDisplay.
        /// </summary>
        protected virtual void HideWithTransition()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            switch (fadeType)
            {
                case FadeType.Fade:
                    // Raycasts stop at once, so the panel cannot be clicked while it fades out.
                    CanvasGroup.blocksRaycasts = false;
                    if (fadeInCoroutine != null)
                    {
                        MagicLibCoroutineHandler.singleton.StopCoroutine(fadeInCoroutine);
                    }

                    fadeInCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(MagicLibCoroutineHandler.singleton,
                        CanvasGroup,
                        0,
                        displayFadeDuration,
                        useUnscaleTime,
                        gameObject);

                    // Scheduled with the same duration as the fade, so with defaults
                    // AfterHideAction runs 0.5 s later, once alpha has reached 0.
                    afterHideCallback = MagicUtility.RunAfter(AfterHideAction, displayFadeDuration,
                        useUnscaleTime);
                    break;
                case FadeType.Animation:
                    CanvasGroup.blocksRaycasts = false;
                    fadeAnimator.Play(fadeHideAnimName);
                    afterHideCallback = MagicUtility.RunAfter(AfterHideAction, destroyDisableAfterTime,
                        useUnscaleTime);
                    break;
            }
        }

        /// <summary>
        /// Clears afterHideCallback first, so later calls do not try to cancel a callback that has
        /// already run.
        /// </summary>
        private void AfterHideAction()
        {
            afterHideCallback = null;
            try
            {
                if (active)
                {
                    // Alpha is left at whatever the fade or animation produced.
                    DisableCanvasGroup(false);
                    if (disableAfterHide)
                    {
                        gameObject.SetActive(false);
                    }

                    if (destroyAfterHide)
                    {
                        DestroyModule();
                    }
                }
            }
            catch (Exception e)
            {
                MagicDebug.DebugLogException(e);
            }
        }

        /// <summary>
        /// Captures the prefab's initial layout into initInfo when it is pre-pooled.
        /// </summary>
        public virtual IEnumerator OnPrePool()
        {
            RegisterifNeeded();
            SetInitInfo();
            yield return null;
        }

        /// <summary>
        /// Repeats the Awake setup for an instance taken from the pool.
        /// </summary>
        public virtual void OnInstantiate()
        {
            RegisterifNeeded();
            CheckLinks();
            if (!setAsDisplayedByDefault)
            {
                DisableCanvasGroup(false);
            }
        }

        public virtual void OnRelease()
        {
            if (afterHideCallback != null)
            {
                MagicUtility.CancelRunAfter(afterHideCallback);
                afterHideCallback = null;
            }

            if (unregisterOnRelease && registerModule && UIModuleManager.singleton)
            {
                UIModuleManager.singleton.UnRegisterModule(this);
            }

            // CheckLinks allocates an empty snapshot on its next run, and it is refilled the next
            // time DisableCanvasGroup detaches the object.
            oldInfo = null;
        }
    }
}
