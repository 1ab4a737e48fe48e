/*
 * Base for hold-to-confirm widgets. Each frame, in unscaled time, it polls the subclass's
 * IsButtonPressed. The timer grows while the button is held and drains after release, with
 * callbacks raised when a press starts, on release, on validation and when the timer drains back
 * to zero. Progress is shown as an image fill, and ReinitTimer resets the state and can pause
 * polling for a while.
 */
using Rewired;
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class LongPressValidationUI : MonoBehaviour
{
    public float timeToValidate = 1f;
    public Image fillImage;

    public Action OnValidate;
    public Action OnBeginValidation;
    public Action OnValidationBackToZero;
    public Action OnReleaseButton;

    public bool Disable { get; set; }
    protected bool buttonPressed = false;

    protected float validationTimer;
    protected float tempDisableTimer;

    public void Update()
    {
        if (Disable)
            return;

        // During a temporary disable, the timer and the fill image stay frozen.
        if (tempDisableTimer > 0)
        {
            tempDisableTimer -= Time.unscaledDeltaTime;
            return;
        }

        if (IsButtonPressed())
        {
            if (buttonPressed)
            {
                validationTimer += Time.unscaledDeltaTime;
                // Once reached, the timer is clamped back to timeToValidate, so each further held
                // frame exceeds it again and OnValidate fires every frame until release.
                if (validationTimer > timeToValidate)
                {
                    if (OnValidate != null)
                        OnValidate();

                    validationTimer = timeToValidate;
                }
            }
            else
            {
                // The first pressed frame only starts the hold; time accumulates from the next
                // frame.
                buttonPressed = true;
                validationTimer = 0f;

                if (OnBeginValidation != null)
                    OnBeginValidation();
            }
        }
        else
        {
            if (buttonPressed)
            {
                if (OnReleaseButton != null)
                    OnReleaseButton();

                buttonPressed = false;
            }

            // The timer drains at the rate it filled: released at 0.6 of a 1-second hold, it
            // reaches zero 0.6 seconds later.
            if (validationTimer > 0f)
            {
                validationTimer -= Time.unscaledDeltaTime;
                if (validationTimer < 0f)
                {
                    validationTimer = 0f;

                    if (OnValidationBackToZero != null)
                        OnValidationBackToZero();
                }
            }
        }

        UpdateFillImage();
    }

    public abstract bool IsButtonPressed();

    public virtual void UpdateFillImage()
    {
        // validationTimer stays between 0 and timeToValidate here, so the fill runs from 0 to 1.
        fillImage.fillAmount = validationTimer / timeToValidate;
    }

    public void ReinitTimer(float tempDisableDuration = 0f)
    {
        buttonPressed = false;
        validationTimer = 0;
        tempDisableTimer = tempDisableDuration;
    }
}
