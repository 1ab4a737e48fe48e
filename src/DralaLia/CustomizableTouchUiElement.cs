/*
 * Holds one draggable, square touch-region widget of the touch-layout editor. It keeps two
 * snapshots of position and size, defaults and last valid, which callers can restore. It tests
 * screen points against its region through the manager's UI camera. Resizes are clamped to the min
 * and max range, and size is stored as the width and written to both axes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DralaLia
{
  public class CustomizableTouchUiElement : MonoBehaviour
  {
    public Image touchRegionImage;
    public RectTransform elementRect;
    public RectTransform touchRegion;
    public float minSize = 100;
    public float maxSize = 350;
    public bool canResize = true;
    public CustomizableTouchUiManager CustomTouchManager { get; set; }
    Vector3 defaultPosition;
    float defaultSize;
    Vector3 lastValidPosition;
    float lastValidSize;

    public void SaveCurrentValueAsDefault()
    {
      defaultPosition = elementRect.anchoredPosition;
      defaultSize = touchRegion.sizeDelta.x;
    }

    public void ResetToDefault()
    {
      elementRect.anchoredPosition = defaultPosition;
      ResizeTouchRegion(defaultSize);
    }

    public void SaveCurrentValueAsLastValid()
    {
      lastValidPosition = elementRect.anchoredPosition;
      lastValidSize = touchRegion.sizeDelta.x;
    }

    public void ResetToLastValid()
    {
      elementRect.anchoredPosition = lastValidPosition;
      ResizeTouchRegion(lastValidSize);
    }

    public bool IsTouch(Vector2 touchPosition)
    {
      return RectTransformUtility.RectangleContainsScreenPoint(touchRegion, touchPosition,
        CustomTouchManager.GetUICamera());
    }


    /// <summary>
    /// Does nothing when canResize is false, so resets and enlargements then keep the current size.
    /// Otherwise the value is clamped before use, e.g. 400 with the default range becomes 350.
    /// </summary>
    public void ResizeTouchRegion(float newSize)
    {
      if (!canResize)
      {
        return;
      }
      newSize = Mathf.Clamp(newSize, minSize, maxSize);

      touchRegion.sizeDelta = new Vector2(newSize, newSize);
    }

    public void EnlargeTouchRegion(float deltaSize)
    {
      float newSize = touchRegion.sizeDelta.x + deltaSize;
      ResizeTouchRegion(newSize);
    }


    public void MarkAsSelected(bool selected)
    {
      if (selected)
      {
        // Keeps the image's RGB and sets only alpha, as the manager's value divided by 256, e.g.
        // 150 gives about 0.59.
        touchRegionImage.color = new Color(touchRegionImage.color.r, touchRegionImage.color.g, touchRegionImage.color.b,
          CustomTouchManager.selectedElementAlpha / 256);
      }
      else
      {
        touchRegionImage.color = new Color(touchRegionImage.color.r, touchRegionImage.color.g, touchRegionImage.color.b,
          CustomTouchManager.unselectedElementAlpha / 256);
      }
    }
  }
}
