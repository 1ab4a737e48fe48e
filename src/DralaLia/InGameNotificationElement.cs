/*
 * Shows one timed notification. DisplayNotification sets the sprite, hiding the image when the
 * sprite is null, sets the text, shows the element and starts a countdown from the owning
 * InGameNotificationUI's data. Update spends it in scaled or unscaled time, then hides the element
 * and reports it through IsHiding.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaLia
{
  public class InGameNotificationElement : UIModule
  {
    public RectTransform rectTransform;

    public Image image;
    public TextMeshProUGUI text;

    public Action<InGameNotificationElement> IsHiding;
    InGameNotificationUI relatedUI;
    float lifeTime;
    /// <summary>
    /// Stops the countdown once hiding starts, so a timeout calls HideUI only once per display.
    /// </summary>
    bool isHiding;
    public void DisplayNotification(Sprite notificationImage, string notificationText, InGameNotificationUI notifUI)
    {
      relatedUI = notifUI;
      image.gameObject.SetActive(notificationImage != null);
      image.sprite = notificationImage;
      text.text = notificationText;
      isHiding = false;

      DisplayUI(false);
      lifeTime = relatedUI.data.notificationLifeDuration;
    }

    public void Update()
    {
      if (isHiding)
      {
        return;
      }

      lifeTime -= relatedUI.data.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

      if (lifeTime <= 0)
      {
        HideUI(false);
      }
    }

    public override void HideUI(bool instant = true)
    {
      base.HideUI(instant);
      isHiding = true;
      IsHiding(this);
    }
  }
}
