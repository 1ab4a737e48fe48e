/*
 * Shows a ratio as a bar, either by resizing RectTransforms (FillType.Size) or by setting
 * Image.fillAmount (FillType.Fill). With smoothing on, one bar jumps to each new ratio and the
 * other eases after it. A loss leaves a trailing chunk recoloured with MainBarColor, and a gain
 * leaves a leading chunk recoloured with AuxiliaryBarColor. InitProgressBarWidth measures the full
 * widths once, InitProgressBar resets to them, and ApplyNewMaxLife widens them.
 * ApplyNewProgressRatio then maps ratios onto those widths. Easing and delays run as coroutines on
 * the UIModuleManager singleton, and a bar only ever has one fill animation running at a time.
 */
#region Using Directives

using System.Collections;

using Magic;
using Magic.Helpers;
using DralaLia;

using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

#endregion Using Directives

/// <summary>
/// Alternative for ProgressBarUI, need to be put in UIModuleManager prefab.
/// </summary>
public class ProgressBarUI : MonoBehaviour
{
    #region Parameters

    #region Links

    /// <summary>
    /// Picks which widgets every write uses: Size drives the RectTransform fields and Fill drives
    /// the Image fields.
    /// </summary>
    public FillType fillType;

    // =========================================================

    public float waitTimeBeforeTransition = 0f;

    /// <summary>
    /// When false, every change is written straight to the widgets and no easing coroutine starts;
    /// OnEnable also hides the transition bar.
    /// </summary>
    public bool smoothProgressionChange = true;
    /// <summary>
    /// When false, gains snap at once while losses still ease.
    /// </summary>
    public bool smoothProgressionChangeOnIncrease = true;
    /// <summary>
    /// Any value above zero replaces the measured width of progressBarRectTransform as the full
    /// width; the default -1 means measure it.
    /// </summary>
    public float overrideInitialProgressBarWidth = -1f;

    /// <summary>
    ///  Use only with FillType.Size
    /// </summary>
    public RectTransform progressBarRectTransform;

    /// <summary>
    /// Use only with FillType.Fill
    /// </summary>
    public Image progressBar;

    // =========================================================

    [Tooltip("Delay duration for Increase bar effect after we increase it")]
    public float delayEffectAfterIncreaseBar;
    /// <summary>
    /// With smoothing on, decides whether the easing moves the transition bar on a loss (true) or
    /// always moves the main bar itself (false).
    /// </summary>
    public bool useTransitionFillBar = true;
    /// <summary>
    /// Seconds the easing takes; a call can pass its own duration, and -1 there means use this one.
    /// </summary>
    public float transitionDuration = 0.25f;

    // TRANSITION FILL BAR
    /// <summary>
    /// Use only with FillType.Size
    /// </summary>
    [Space]
    public RectTransform transitionFillBarRectTransform;
    /// <summary>
    /// Use only with FillType.Fill
    /// </summary>
    public Image transitionFillBar;

    /// <summary>
    /// Recoloured on every applied change, together with transitionFillBarChilds: MainBarColor on a
    /// loss, AuxiliaryBarColor on a gain.
    /// </summary>
    public Image transitionFillBarChild;
    [Tooltip("For Transition Fill Bar with multiple childs")]
    public Image[] transitionFillBarChilds;

    // =========================================================

    public bool smoothMaxLifeChange = true;
    /// <summary>
    /// With a background assigned, this makes max-life growth skip the first lifeBarOffset units of
    /// the background and also resizes the background on screen.
    /// </summary>
    public bool adjustLifeBarOffset = false;
    public float lifeBarOffset = 150f;
    /// <summary>
    /// Chooses Time.unscaledDeltaTime over Time.deltaTime for the easing timer and the one-frame
    /// delays.
    /// </summary>
    public bool useUnscaledTime;

    [Space]
    public RectTransform backgroundRectTransform;

    // =========================================================

    /// <summary>
    /// Params: {0} --> current value; {1} --> max value
    /// </summary>
    public string textFormat = "{0}/{1}";

    /// <summary>
    /// Both texts are optional; UpdateValues writes to whichever are assigned.
    /// </summary>
    [Space]
    public Text textToFill;
    public TMPro.TextMeshProUGUI textToFillTMP;

    // =========================================================

    [Space]
    [FormerlySerializedAs("healableBarRectTransform")]
    public RectTransform auxiliaryBarRectTransform;
    [FormerlySerializedAs("healableBar")]
    public Image auxiliaryBar;

    // =========================================================

    protected Material myMaterial;

    public string MyParam {
        get;
        set;
    }

    public float WeaponRatio {
        get;
        set;
    }

    #endregion Links

    private bool setOnce = true;

    /// <summary>
    /// Set to false on a loss and to true on a gain by ApplyNewProgressRatio.
    /// </summary>
    public bool IsDamaged {
        get;
        set;
    }

    /// <summary>
    /// A percentage of the auxiliary bar to hide; its width is clamp01(1 - AuxiliaryRatio/100)
    /// times its maximum, so 25 on a 200-wide maximum gives 150.
    /// </summary>
    public float AuxiliaryRatio {
        get;
        set;
    }

    public Color MainBarColor {
        get;
        set;
    }

    public Color AuxiliaryBarColor {
        get;
        set;
    }

    /// <summary>
    /// Set on every applied change and in InitUpdate; only the end of UpdateProgressBar clears it.
    /// </summary>
    protected bool isFillUpdateActive = false;

    //=========================================================

    private Coroutine updateFillCoroutine;
    /// <summary>
    /// Kept so that a new max increase cancels a delayed effect that is still pending.
    /// </summary>
    private Coroutine increaseBarCoroutine;

    /// <summary>
    /// Widths as first measured; InitProgressBar returns to them to undo any ApplyNewMaxLife
    /// growth.
    /// </summary>
    private float initialBackgroundWith;
    private float initialProgressBarWith;

    /// <summary>
    /// Current full widths, where a ratio of 1 lands; ApplyNewMaxLife scales them.
    /// </summary>
    private float maximumBackgroundWidth;
    private float maximumProgressBarWidth;
    private float maximumAuxiliaryBarWith;

    /// <summary>
    /// The ratio now shown, used to detect a change and its direction; it starts at 1, so the first
    /// lower value counts as a loss.
    /// </summary>
    protected float lastProgressRatio = 1f;

    #endregion Parameters

    private Animator animShow;

    private bool isInit;

    public enum FillType { Size, Fill }

    /// <summary>
    /// Only stores the values; nothing here applies them to the material.
    /// </summary>
    public void SetMaterialParam(Material mat, string myparam, float ratio)
    {
        myMaterial = mat;
        MyParam = myparam;
        WeaponRatio = ratio;
    }

    //=========================================================

    #region MonoBehaviour Functions
    void Awake()
    {
        // Skipped when InitProgressBarWidth was already called, so the widths are not measured
        // twice.
        if (!isInit) {
            InitProgressBarWidth();
        }
    }

    void OnEnable()
    {
        // The transition bar is shown only when both smoothing and the transition bar are on.
        if (transitionFillBarRectTransform) {
            transitionFillBarRectTransform.gameObject.SetActive(smoothProgressionChange && useTransitionFillBar);
        }
    }

    void Update()
    {

    }
    #endregion

    #region Help Functions

    /// <summary>
    /// Reads the on-screen widths as both the initial and the maximum widths.
    /// progressBarRectTransform must be assigned unless overrideInitialProgressBarWidth is above
    /// zero.
    /// </summary>
    public void InitProgressBarWidth()
    {
        if (backgroundRectTransform) {
            initialBackgroundWith = backgroundRectTransform.sizeDelta.x;

            maximumBackgroundWidth = initialBackgroundWith;
        }

        initialProgressBarWith = overrideInitialProgressBarWidth > 0f ? overrideInitialProgressBarWidth : progressBarRectTransform.sizeDelta.x;

        maximumProgressBarWidth = overrideInitialProgressBarWidth > 0f ? overrideInitialProgressBarWidth : progressBarRectTransform.sizeDelta.x;

        if (auxiliaryBarRectTransform) {
            maximumAuxiliaryBarWith = auxiliaryBarRectTransform.sizeDelta.x;
        }

        isInit = true;
    }

    /// <summary>
    /// Stops a running fill animation first; otherwise it would keep writing widths over the reset
    /// ones.
    /// </summary>
    public virtual void InitProgressBar(float maxValue)
    {
        if (updateFillCoroutine != null) {
            UIModuleManager.singleton.StopCoroutine(updateFillCoroutine);
            updateFillCoroutine = null;
        }

        // Drops any growth added by ApplyNewMaxLife; the bar is drawn full again.
        lastProgressRatio = 1f;
        maximumProgressBarWidth = initialProgressBarWith;
        maximumBackgroundWidth = initialBackgroundWith;

        try {
            if (progressBarRectTransform) {
                progressBarRectTransform.sizeDelta = new Vector2(initialProgressBarWith, progressBarRectTransform.sizeDelta.y);
            }

            if (auxiliaryBarRectTransform) {
                // From here on, the auxiliary bar's full width equals the main bar's initial
                // width.
                maximumAuxiliaryBarWith = initialProgressBarWith;
                auxiliaryBarRectTransform.sizeDelta = new Vector2(Mathf.Clamp01(1f - (AuxiliaryRatio) / 100f) * maximumAuxiliaryBarWith, auxiliaryBarRectTransform.sizeDelta.y);
            }

            if (transitionFillBarRectTransform) {
                transitionFillBarRectTransform.sizeDelta = new Vector2(initialProgressBarWith, progressBarRectTransform.sizeDelta.y);
            }

            if (backgroundRectTransform) {
                backgroundRectTransform.sizeDelta = new Vector2(initialBackgroundWith, backgroundRectTransform.sizeDelta.y);
            }
        }
        catch (System.Exception ex) {
            // A missing widget during the reset is logged, not thrown, so callers continue.
            MagicDebug.DebugLogException(ex);
        }
    }

    /// <summary>
    /// "F0" rounds both numbers to whole values, so 37.6 and 100 with the default format give
    /// "38/100".
    /// </summary>
    public virtual void UpdateValues(float val, float max)
    {
        if (textToFill) {
            textToFill.text = string.Format(textFormat, val.ToString("F0"), max.ToString("F0"));
        }

        if (textToFillTMP) {
            textToFillTMP.text = string.Format(textFormat, val.ToString("F0"), max.ToString("F0"));
        }
    }

    /// <summary>
    /// Plays ShowContent or HideContent only when animShow is set; otherwise it does nothing.
    /// </summary>
    public void ShowLifeBar(bool _active)
    {
        if (animShow) {
            if (_active) {
                animShow.Play("ShowContent");
            }
            else {
                animShow.Play("HideContent");
            }
        }
    }

    #endregion

    #region Fill Progress Functions

    /// <summary>
    /// Passes -1 so that the easing uses transitionDuration.
    /// </summary>
    public virtual void ApplyNewProgressRatio(float newRatio, bool force = false, bool instant = false)
    {
        ApplyNewProgressRatio(newRatio, -1f, force, instant);
    }

    /// <summary>
    /// Applies a ratio where 1 is full. force re-applies an unchanged ratio, and instant skips
    /// easing. The call is ignored until widths are known.
    /// </summary>
    public virtual void ApplyNewProgressRatio(float newRatio, float overrideTransitionDuration, bool force = false, bool instant = false)
    {
        // A zero maximum means the widths were never measured or the bar has no width, so there is
        // nothing to scale.
        if (maximumProgressBarWidth == 0f) {
            return;
        }

        // An equal ratio is not a change unless forced, and a forced equal ratio takes the loss
        // path because increaseRatio is false.
        bool hasToChange = lastProgressRatio != newRatio;

        bool increaseRatio = newRatio > lastProgressRatio;

        if (hasToChange || force) {
            // Progress bar dont needs to be updated every frame, only when a value is changed

            if (useTransitionFillBar || (!useTransitionFillBar && !smoothProgressionChange)) {
                // Runs only if useTransitionFillBar is on or smoothing is off. On a loss, or
                // without smoothing, the main bar takes the ratio at once; on a smoothed gain the
                // transition bar does. For example, going from 1 to 0.6 on a 200-wide bar sets the
                // main bar to 120 now and leaves the transition bar at 200 for the coroutine to
                // shrink.
                switch (fillType) {
                    case FillType.Size:
                        (!increaseRatio || !smoothProgressionChange ? progressBarRectTransform : transitionFillBarRectTransform).sizeDelta = new Vector2(Mathf.Clamp01(newRatio) * maximumProgressBarWidth, progressBarRectTransform.sizeDelta.y);

                        if (auxiliaryBarRectTransform) {
                            auxiliaryBarRectTransform.sizeDelta = new Vector2(Mathf.Clamp01(1f - (AuxiliaryRatio / 100f)) * maximumAuxiliaryBarWith, auxiliaryBarRectTransform.sizeDelta.y);
                        }
                        break;

                    case FillType.Fill:
                        (!increaseRatio || !smoothProgressionChange ? progressBar : transitionFillBar).fillAmount = Mathf.Clamp01(newRatio);
                        break;
                }
            }

            // Without smoothing, the immediate write above is the only update.
            if (smoothProgressionChange) {

                // ========================================

                if ((!instant) && (!increaseRatio || smoothProgressionChangeOnIncrease)) {

                    // Initialize corroutine
                    if (updateFillCoroutine != null) {
                        UIModuleManager.singleton.StopCoroutine(updateFillCoroutine);
                        updateFillCoroutine = null;
                    }

                    // Runs on the manager so that the easing carries on even if this object is
                    // deactivated; the previous run is stopped first because both would share the
                    // timer fields.
                    updateFillCoroutine = UIModuleManager.singleton.StartCoroutine(UpdateProgressBar(newRatio, increaseRatio, overrideTransitionDuration));

                }
                else {

                    // Initialize corroutine
                    if (updateFillCoroutine != null) {
                        UIModuleManager.singleton.StopCoroutine(updateFillCoroutine);
                        updateFillCoroutine = null;
                    }

                    // Handles instant changes and gains with smoothProgressionChangeOnIncrease
                    // off; both bars jump to the new ratio here.
                    switch (fillType) {
                        case FillType.Size:
                            if (transitionFillBarRectTransform) {
                                transitionFillBarRectTransform.sizeDelta = new Vector2(Mathf.Clamp01(newRatio) * maximumProgressBarWidth, progressBarRectTransform.sizeDelta.y);
                            }
                            if (increaseRatio | instant) {
                                progressBarRectTransform.sizeDelta = new Vector2(Mathf.Clamp01(newRatio) * maximumProgressBarWidth, progressBarRectTransform.sizeDelta.y);
                            }

                            if (auxiliaryBarRectTransform) {
                                auxiliaryBarRectTransform.sizeDelta = new Vector2(Mathf.Clamp01(1f - (AuxiliaryRatio / 100f)) * maximumAuxiliaryBarWith, progressBarRectTransform.sizeDelta.y);
                            }
                            break;

                        case FillType.Fill:
                            transitionFillBar.fillAmount = Mathf.Clamp01(newRatio);
                            if (increaseRatio | instant) {
                                progressBar.fillAmount = Mathf.Clamp01(newRatio);
                            }
                            break;
                    }
                }
            }

            isFillUpdateActive = true;

            // ========================================

            if (!increaseRatio) { // Damage
                // A loss or unchanged ratio sets false and recolours the trailing chunk with
                // MainBarColor.
                IsDamaged = false;

                if (transitionFillBarChild) {
                    transitionFillBarChild.color = MainBarColor;
                }
                if (transitionFillBarChilds != null) {
                    for (int i = 0; i < transitionFillBarChilds.Length; i++) {
                        transitionFillBarChilds[i].color = MainBarColor;
                    }
                }
            }
            else { // Heal
                // A gain sets true and shows the leading chunk in AuxiliaryBarColor.
                IsDamaged = true;

                if (transitionFillBarChild) {
                    transitionFillBarChild.color = AuxiliaryBarColor;
                }
                if (transitionFillBarChilds != null) {
                    for (int i = 0; i < transitionFillBarChilds.Length; i++) {
                        transitionFillBarChilds[i].color = AuxiliaryBarColor;
                    }
                }
            }

            // ========================================

            lastProgressRatio = newRatio;
        }
    }

    #endregion Fill Progress Functions

    #region Background

    /// <summary>
    /// increaseRatio is the fraction to add to the full widths; 0.5 turns a 200-wide bar into 300.
    /// </summary>
    public virtual void ApplyNewMaxLife(float increaseRatio)
    {
        // Life Increase
        if (smoothMaxLifeChange) {
            // Progress Bar
            float saveProgressBarWidth = maximumProgressBarWidth * lastProgressRatio;

            // With the offset, only the part beyond lifeBarOffset grows: a 350 background with
            // offset 150 and increaseRatio 0.5 becomes 350 + 200×0.5 = 450.
            if (adjustLifeBarOffset && backgroundRectTransform) {
                // Background
                maximumBackgroundWidth += (maximumBackgroundWidth - lifeBarOffset) * increaseRatio;
            }
            else {
                // Background
                maximumBackgroundWidth += maximumBackgroundWidth * increaseRatio;
            }

            // Progress Bar
            maximumProgressBarWidth += maximumProgressBarWidth * increaseRatio;
            maximumAuxiliaryBarWith += maximumAuxiliaryBarWith * increaseRatio;

            // Without offset mode, only the tracked background maximum grows and its on-screen
            // width is left alone.
            if (adjustLifeBarOffset && backgroundRectTransform) {
                // Background
                backgroundRectTransform.sizeDelta = new Vector2(maximumBackgroundWidth, backgroundRectTransform.sizeDelta.y);
            }

            // Keeps the filled pixels unchanged: 200 wide at 0.5 gives 100, and after growing to
            // 300 the ratio becomes 100/300 ≈ 0.33.
            lastProgressRatio = saveProgressBarWidth / maximumProgressBarWidth;

            switch (fillType) {
                case FillType.Size:
                    progressBarRectTransform.sizeDelta = new Vector2(maximumProgressBarWidth * lastProgressRatio, progressBarRectTransform.sizeDelta.y);

                    if (transitionFillBarRectTransform) {
                        transitionFillBarRectTransform.sizeDelta = new Vector2(maximumProgressBarWidth * lastProgressRatio, progressBarRectTransform.sizeDelta.y);
                    }

                    if (auxiliaryBarRectTransform) {
                        auxiliaryBarRectTransform.sizeDelta = new Vector2(Mathf.Clamp01(1f - (AuxiliaryRatio / 100f)) * maximumAuxiliaryBarWith, progressBarRectTransform.sizeDelta.y);
                    }
                    break;

                // In Fill mode the RectTransforms are still resized, using the new ratio and
                // maximum.
                case FillType.Fill:
                    progressBarRectTransform.sizeDelta = new Vector2(Mathf.Clamp01(lastProgressRatio) * maximumProgressBarWidth, progressBarRectTransform.sizeDelta.y);

                    if (transitionFillBarRectTransform) {
                        transitionFillBarRectTransform.sizeDelta = new Vector2(Mathf.Clamp01(lastProgressRatio) * maximumProgressBarWidth, transitionFillBarRectTransform.sizeDelta.y);
                    }
                    break;
            }
        }

        // Indicator

        if (increaseRatio > 0f) { // BARRA GANAS DE VIDA
            // Restarts the delayed effect, so repeated increases trigger it once after the last
            // one.
            if (increaseBarCoroutine != null) {
                UIModuleManager.singleton.StopCoroutine(increaseBarCoroutine);
                increaseBarCoroutine = null;
            }

            increaseBarCoroutine = UIModuleManager.singleton.StartCoroutine(IncreaseMaxBar());
        }
    }

    protected IEnumerator IncreaseMaxBar()
    {
        // A zero delay waits about one frame's delta instead.
        float delay = delayEffectAfterIncreaseBar == 0f ? (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) : delayEffectAfterIncreaseBar;
        yield return useUnscaledTime ? (object)new WaitForSecondsRealtime(delay) : new WaitForSeconds(delay);

        BeginIncreaseMaxBar();
    }

    #endregion Background

    /// <summary>
    /// Working state for the one running UpdateProgressBar, filled in by InitUpdate.
    /// </summary>
    private float timer;
    private float progressInitialValue;
    private Image toChange;
    private RectTransform toChangeRect;
    private float lastDesiredFillRatio;

    #region Coroutine

    private void InitUpdate(float desiredFillRatio)
    {
        // Without a wait, the timer starts one frame in, so the first eased frame already moves.
        timer = waitTimeBeforeTransition != 0f ? 0f : (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);

        progressInitialValue = 0f;

        switch (fillType) {
            case FillType.Size:
                // Easing starts from whatever the chosen widget shows now, even if an earlier
                // animation was stopped midway.
                progressInitialValue = toChangeRect.sizeDelta.x;
                break;

            case FillType.Fill:
                progressInitialValue = toChange.fillAmount;
                break;
        }

        isFillUpdateActive = true;

        lastDesiredFillRatio = desiredFillRatio;
    }

    /// <summary>
    /// Moves one widget from its current value to desiredFillRatio over the duration, after an
    /// optional wait, then writes the exact end value.
    /// </summary>
    protected virtual IEnumerator UpdateProgressBar(float desiredFillRatio, bool increaseRatio, float overrideTransitionDuration = -1f)
    {
        // Chooses the widget to ease: on a loss with the transition bar on, it is the transition
        // bar; otherwise it is the main bar.
        toChange = useTransitionFillBar && !increaseRatio ? transitionFillBar : progressBar;
        toChangeRect = useTransitionFillBar && !increaseRatio ? transitionFillBarRectTransform : progressBarRectTransform;

        if (waitTimeBeforeTransition != 0f) {
            yield return useUnscaledTime ? (object)new WaitForSecondsRealtime(waitTimeBeforeTransition) : new WaitForSeconds(waitTimeBeforeTransition);
        }

        float tt = 0f;

        InitUpdate(desiredFillRatio);

        // Progress is elapsed time over duration: 0.25 s at 0.05 s per frame takes about five
        // frames. A zero duration makes tt infinite or NaN, so the loop is skipped.
        tt = timer / (overrideTransitionDuration == -1f ? transitionDuration : overrideTransitionDuration);

        while (tt < 1f) {
            try {
                switch (fillType) {
                    case FillType.Size:
                        if (toChangeRect && progressBarRectTransform) {
                            toChangeRect.sizeDelta = new Vector2(Mathf.Lerp(progressInitialValue, lastDesiredFillRatio * maximumProgressBarWidth, tt), progressBarRectTransform.sizeDelta.y);
                        }
                        break;

                    case FillType.Fill:
                        if (toChange) {
                            toChange.fillAmount = Mathf.Lerp(progressInitialValue, lastDesiredFillRatio, tt);
                        }
                        break;
                }

                timer += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            }
            catch {
                // Any exception while easing ends the loop, and the code goes straight to the
                // final write.
                break;
            }

            yield return null;

            tt = timer / (overrideTransitionDuration == -1f ? transitionDuration : overrideTransitionDuration);
        }

        // Ends
        switch (fillType) {
            // The final write removes leftover easing error; Size clamps the ratio, while Fill
            // writes desiredFillRatio as given.
            case FillType.Size:
                if (toChangeRect && progressBarRectTransform) {
                    toChangeRect.sizeDelta = new Vector2(Mathf.Clamp01(lastDesiredFillRatio) * maximumProgressBarWidth, progressBarRectTransform.sizeDelta.y);
                }
                break;

            case FillType.Fill:
                if (toChange) {
                    toChange.fillAmount = desiredFillRatio;
                }
                break;
        }

        // Clearing the handle keeps later calls from stopping a coroutine that has already
        // finished.
        updateFillCoroutine = null;
        isFillUpdateActive = false;
    }

    #endregion Coroutine

    #region Virtual Functions

    /// <summary>
    /// Called once the max-increase delay has passed; empty here, so subclasses supply the effect.
    /// </summary>
    protected virtual void BeginIncreaseMaxBar()
    {
    }

    /// <summary>
    /// Use to notice the auxiliary bar has to be updated
    /// </summary>
    public virtual void UpdateAuxiliaryBar()
    {
        if (auxiliaryBarRectTransform == null) {
            return;
        }

        auxiliaryBarRectTransform.sizeDelta = new Vector2(Mathf.Clamp01(1f - (AuxiliaryRatio / 100f)) * maximumAuxiliaryBarWith, auxiliaryBarRectTransform.sizeDelta.y);
    }

    #endregion Virtual Functions

    private void DebugApplyNewRatio(float ratio, bool force, bool instant)
    {
        ApplyNewProgressRatio(ratio, force, instant);
    }
}
