/*
 * Runs an on-screen editor where the player moves and resizes touch controls, each
 * CustomizableTouchLink pairing an editor widget with the in-game buttons and zones it stands for.
 * Init copies the in-game layout into the widgets and records it as both default and last valid.
 * Update turns a one-finger drag into a move and a two-finger pinch into a resize of the selected
 * widget, each held back by active forbidden zones. Apply and reset go through a confirmation
 * window that freezes editing. Confirming an apply pushes widget values to the in-game rects and
 * the save hook, and cancelling restores the last valid snapshot.
 */
using System;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DralaLia
{
  public class CustomizableTouchUiManager : MonoBehaviour
  {
    /// <summary>
    /// Read by CustomizableTouchUiElement.MarkAsSelected, which divides these values by 256.
    /// </summary>
    public float selectedElementAlpha = 150;
    public float unselectedElementAlpha = 64;
    /// <summary>
    /// Array order is the priority order for touch hits and the index each save entry is matched
    /// to.
    /// </summary>
    public CustomizableTouchLink[] customizableElements;
    /// <summary>
    /// Rects a dragged or resized widget may not run into; only those active in the hierarchy are
    /// checked.
    /// </summary>
    public RectTransform[] forbiddenZone;
    public GameObject confirmationWindowPrefab;
    [I2Term]
    public string confirmResetDescTerm;
    [I2Term]
    public string confirmResetTitleTerm;
    [I2Term]
    public string confirmApplyDescTerm;
    [I2Term]
    public string confirmApplyTitleTerm;
    public RectTransform mainCanvas;
    /// <summary>
    /// Invoked after an apply is confirmed or cancelled.
    /// </summary>
    public Action onExitCustimizeMenu;
    /// <summary>
    /// Index into customizableElements, or -1 when nothing is selected.
    /// </summary>
    int selectedElement = -1;
    /// <summary>
    /// Set by a touch that began on a widget and cleared when a touch ends or is cancelled; drags
    /// move the widget only while it is set.
    /// </summary>
    bool moving;
    ConfirmWindow confirmWndComp;
    /// <summary>
    /// Set while a confirmation window is open; it stops touch editing and keeps a second window
    /// from opening.
    /// </summary>
    bool disableUpdate;

    /// <summary>
    /// Lets LoadElementValuesFromSave, which may run before Awake, and Awake share one Init.
    /// </summary>
    bool init;

    Vector3 lastTouchPosition;

    void Awake()
    {
      if (init)
      {
        return;
      }
      Init();
    }

    /// <summary>
    /// Seeds each widget from its first associated button's position and first zone's width, where
    /// those exist; the size is skipped when the widget cannot resize. The resulting layout is then
    /// recorded as both the default and the last valid snapshot.
    /// </summary>
    void Init()
    {
      for (int i = 0; i < customizableElements.Length; i++)
      {
        customizableElements[i].customTouchElement.CustomTouchManager = this;
        if (customizableElements[i].associatedTouchButtons.Length >= 1 &&
            customizableElements[i].associatedTouchButtons[0] != null)
        {
          customizableElements[i].customTouchElement.elementRect.anchoredPosition =
            customizableElements[i].associatedTouchButtons[0].anchoredPosition;
        }

        if (customizableElements[i].associatedTouchZones.Length >= 1 &&
            customizableElements[i].associatedTouchZones[0] != null)
        {
          customizableElements[i].customTouchElement.ResizeTouchRegion(customizableElements[i]
            .associatedTouchZones[0].sizeDelta.x);
        }
      }
      for (int i = 0; i < customizableElements.Length; i++)
      {
        customizableElements[i].customTouchElement.SaveCurrentValueAsDefault();
      }

      SaveLastValidPositionAndSize();
      init = true;
    }

    /// <summary>
    /// Clears the highlight on every widget and drops the selection each time the editor is
    /// enabled.
    /// </summary>
    void OnEnable()
    {
      selectedElement = -1;
      for (int i = 0; i < customizableElements.Length; i++)
      {
        customizableElements[i].customTouchElement.MarkAsSelected(false);
      }
    }
    
    void Update()
    {
      if(disableUpdate)
      {
        return;
      }
      UpdateTouchBehaviour();
    }

    /// <summary>
    /// For RectangleContainsScreenPoint, a null camera suits a screen-space overlay canvas;
    /// subclasses return their UI camera otherwise.
    /// </summary>
    public virtual Camera GetUICamera()
    {
      return null;
    }

    /// <summary>
    /// Only one or two touches are handled; three or more are ignored. A single touch that begins
    /// on a widget selects it, with the first match in array order winning, and arms dragging. A
    /// touch that begins elsewhere keeps the old selection without arming it. Two touches resize
    /// the current selection.
    /// </summary>
    void UpdateTouchBehaviour()
    {
      if (Input.touchCount == 0)
      {
        return;
      }

      if (Input.touchCount == 1)
      {
        var touch = Input.GetTouch(0);

        if (touch.phase == TouchPhase.Began)
        {
          for (int i = 0; i < customizableElements.Length; i++)
          {
            if (customizableElements[i].customTouchElement.IsTouch(touch.position))
            {
              if (selectedElement != -1)
              {
                customizableElements[selectedElement].customTouchElement.MarkAsSelected(false);
              }
              selectedElement = i;
              customizableElements[selectedElement].customTouchElement.MarkAsSelected(true);
              moving = true;
              break;
            }
          }

          lastTouchPosition = touch.position;
        }

        if ((touch.phase == TouchPhase.Moved) && selectedElement != -1 && moving)
        {
          UpdateSelectedItemPosition(touch);
          lastTouchPosition = touch.position;
        }

        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
        {
          moving = false;
        }
      }
      else if (Input.touchCount == 2 && selectedElement != -1)
      {
        UpdateSelecteItemSize();
      }
    }

    void UpdateSelectedItemPosition(Touch currentTouch)
    {
      // Converts the finger's screen-pixel movement to canvas units by the width ratio, e.g. 10 px
      // on a 1080 px screen with a 1920-wide canvas gives 10 × 1920 / 1080 ≈ 17.8 units.
      Vector3 delta = (mainCanvas.rect.width / Screen.width * currentTouch.deltaPosition);
      for (int i = 0; i < forbiddenZone.Length; i++)
      {
        if (forbiddenZone[i].gameObject.activeInHierarchy)
        {
          // Each active zone can only cut the offset further, so the final offset has passed every
          // zone in turn.
          delta =
            CheckOffsetWithForbidenZone(customizableElements[selectedElement].customTouchElement, delta,
              forbiddenZone[i]);
        }
      }

      customizableElements[selectedElement].customTouchElement.transform.localPosition += delta;
    }

    /// <summary>
    /// Scratch values shared by both forbidden-zone checks; each call overwrites them, so they
    /// carry nothing between calls.
    /// </summary>
    Vector2 selectedElementMin;
    Vector2 selectedElementMax;
    Vector2 selectedElementWithOffsetMin;
    Vector2 selectedElementWithOffsetMax;

    Vector2 rectZoneMin;
    Vector2 rectZoneMax;

    /// <summary>
    /// Trims a proposed move so the touch region stops just short of the zone, with both rects
    /// measured in their local positions. Each axis is tested on its own, using the current extent
    /// on the other axis to decide whether the zone lies in the path. Example: region x in [0,100]
    /// and zone x in [150,250] with overlapping y. An offset.x of 80 puts the moved max at 180,
    /// past 150. offset.x then becomes 80 − (30 + 0.0001) = 49.9999.
    /// </summary>
    Vector3 CheckOffsetWithForbidenZone(CustomizableTouchUiElement selectedElement, Vector3 offset,
      RectTransform forbiddenZone)
    {
      selectedElementMin.x = selectedElement.elementRect.localPosition.x + selectedElement.touchRegion.rect.xMin;
      selectedElementMin.y = selectedElement.elementRect.localPosition.y + selectedElement.touchRegion.rect.yMin;
      selectedElementMax.x = selectedElement.elementRect.localPosition.x + selectedElement.touchRegion.rect.xMax;
      selectedElementMax.y = selectedElement.elementRect.localPosition.y + selectedElement.touchRegion.rect.yMax;
      rectZoneMin.x = forbiddenZone.localPosition.x + forbiddenZone.rect.xMin;
      rectZoneMin.y = forbiddenZone.localPosition.y + forbiddenZone.rect.yMin;
      rectZoneMax.x = forbiddenZone.localPosition.x + forbiddenZone.rect.xMax;
      rectZoneMax.y = forbiddenZone.localPosition.y + forbiddenZone.rect.yMax;
      selectedElementWithOffsetMin = selectedElementMin + Vector2.right * offset.x;
      selectedElementWithOffsetMax = selectedElementMax + Vector2.right * offset.x;

      if (offset.x != 0)
      {
        if (selectedElementMin.y < rectZoneMax.y && selectedElementMax.y > rectZoneMin.y)
        {
          // Right To Left
          if (offset.x > 0 && selectedElementWithOffsetMax.x > rectZoneMin.x &&
              selectedElementWithOffsetMin.x < rectZoneMax.x)
          {
            // The extra 0.0001 leaves a gap, so on the next frame the strict comparisons no longer
            // see an overlap at the edge.
            offset.x -= selectedElementWithOffsetMax.x - rectZoneMin.x + 0.0001f;
          }
          // Left To Right
          else if (offset.x < 0 && selectedElementWithOffsetMin.x < rectZoneMax.x &&
                   selectedElementWithOffsetMax.x > rectZoneMin.x)
          {
            offset.x += rectZoneMax.x - selectedElementWithOffsetMin.x + 0.0001f;
          }
        }
      }

      // The x correction is not fed into the extents used here, so both axes are judged from the
      // widget's position before this move.
      selectedElementWithOffsetMin = selectedElementMin + Vector2.up * offset.y;
      selectedElementWithOffsetMax = selectedElementMax + Vector2.up * offset.y;

      if (offset.y != 0)
      {
        if (selectedElementMin.x < rectZoneMax.x && selectedElementMax.x > rectZoneMin.x)
        {
          // Top To Bottom
          if (offset.y > 0 && selectedElementWithOffsetMax.y > rectZoneMin.y &&
              selectedElementWithOffsetMin.y < rectZoneMax.y)
          {
            offset.y -= selectedElementWithOffsetMax.y - rectZoneMin.y + 0.0001f;
          }
          // Bottom To Top
          else if (offset.y < 0 && selectedElementWithOffsetMin.y < rectZoneMax.y &&
                   selectedElementWithOffsetMax.y > rectZoneMin.y)
          {
            offset.y += rectZoneMax.y - selectedElementWithOffsetMin.y + 0.0001f;
          }
        }
      }

      return offset;
    }


    /// <summary>
    /// Resizes only if every active zone accepts the change; a single refusal cancels this frame's
    /// resize outright rather than shrinking it.
    /// </summary>
    void UpdateSelecteItemSize()
    {
      if(!customizableElements[selectedElement].customTouchElement.canResize)
      {
        return;
      }
      float delta = 0;
      // delta is already in canvas units and may be negative when the fingers close.
      GetTwoTouchInfos(out delta);

      for (int i = 0; i < forbiddenZone.Length; i++)
      {
        if (forbiddenZone[i].gameObject.activeInHierarchy)
        {
          if(!CheckSizeOffsetWithForbidenZone(customizableElements[selectedElement].customTouchElement, delta, forbiddenZone[i]))
          {
            return;
          }
        }
      }

      customizableElements[selectedElement].customTouchElement.EnlargeTouchRegion(delta);
    }

    /// <summary>
    /// Returns false when the touch region, changed by offset split evenly over both sides, would
    /// overlap the zone on one axis while its current extent overlaps it on the other. Example:
    /// offset 20 widens x [0,100] to [−10,110]; a zone starting at x 105 with overlapping y refuses
    /// the change. A negative offset tests a smaller region, so a shrink is refused only if the
    /// shrunken region still overlaps.
    /// </summary>
    bool  CheckSizeOffsetWithForbidenZone(CustomizableTouchUiElement selectedElement, float offset,
      RectTransform forbiddenZone)
    {
      selectedElementMin.x = selectedElement.elementRect.localPosition.x + selectedElement.touchRegion.rect.xMin;
      selectedElementMin.y = selectedElement.elementRect.localPosition.y + selectedElement.touchRegion.rect.yMin;
      selectedElementMax.x = selectedElement.elementRect.localPosition.x + selectedElement.touchRegion.rect.xMax;
      selectedElementMax.y = selectedElement.elementRect.localPosition.y + selectedElement.touchRegion.rect.yMax;
      rectZoneMin.x = forbiddenZone.localPosition.x + forbiddenZone.rect.xMin;
      rectZoneMin.y = forbiddenZone.localPosition.y + forbiddenZone.rect.yMin;
      rectZoneMax.x = forbiddenZone.localPosition.x + forbiddenZone.rect.xMax;
      rectZoneMax.y = forbiddenZone.localPosition.y + forbiddenZone.rect.yMax;
      selectedElementWithOffsetMin = selectedElementMin - new Vector2(offset / 2, offset / 2);
      selectedElementWithOffsetMax = selectedElementMax + new Vector2(offset / 2, offset / 2);

      if (selectedElementMin.y < rectZoneMax.y && selectedElementMax.y > rectZoneMin.y)
      {
        // Right To Left
        if (selectedElementWithOffsetMax.x > rectZoneMin.x && selectedElementWithOffsetMin.x < rectZoneMax.x)
        {
          return false;
        }
        // Left To Right
        else if (selectedElementWithOffsetMin.x < rectZoneMax.x && selectedElementWithOffsetMax.x > rectZoneMin.x)
        {
          return false;
        }
      }

      if (selectedElementMin.x < rectZoneMax.x && selectedElementMax.x > rectZoneMin.x)
      {
        // Top To Bottom
        if (selectedElementWithOffsetMax.y > rectZoneMin.y && selectedElementWithOffsetMin.y < rectZoneMax.y)
        {
          return false;
        }
        // Bottom To Top
        else if (selectedElementWithOffsetMin.y < rectZoneMax.y && selectedElementWithOffsetMax.y > rectZoneMin.y)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Compares the finger gap now with the gap one frame ago (position minus deltaPosition) and
    /// scales the change to canvas units. Example: a gap going from 100 px to 130 px, with a
    /// 1920-wide canvas on a 960 px screen, gives (130 − 100) × 2 = 60.
    /// </summary>
    void GetTwoTouchInfos(out float deltaDistance)
    {
      var touchZero = Input.GetTouch(0);
      var touchOne = Input.GetTouch(1);

      var touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
      var touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

      var prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
      var touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

      deltaDistance = (touchDeltaMag - prevTouchDeltaMag) * mainCanvas.rect.width / Screen.width;
    }

    void ResetLastValidePositionAndSize()
    {
      for (int i = 0; i < customizableElements.Length; i++)
      {
        customizableElements[i].customTouchElement.ResetToLastValid();
      }
    }
    void SaveLastValidPositionAndSize()
    {
      for (int i = 0; i < customizableElements.Length; i++)
      {
        customizableElements[i].customTouchElement.SaveCurrentValueAsLastValid();
      }
    }

    /// <summary>
    /// Runs Init first if it has not run yet, so defaults still come from the in-game layout and
    /// not from the save. Saved entries are applied by index; entries beyond the array are ignored
    /// and sizes are clamped by each widget. The result becomes the last valid layout and is pushed
    /// to the in-game controls. A null save leaves everything untouched.
    /// </summary>
    public void LoadElementValuesFromSave()
    {
      if (!init)
      {
        Init();
      }

      var saveData = GetElementValuesFromSave();
      if(saveData == null)
      {
        return;
      }

      for (int i = 0; i < saveData.Count; i++)
      {
        if (i < customizableElements.Length && customizableElements[i] != null)
        {
          customizableElements[i].customTouchElement.elementRect.anchoredPosition = new Vector2(saveData[i].xPos, saveData[i].yPos);
          customizableElements[i].customTouchElement.ResizeTouchRegion(saveData[i].size);
        }
      }
      SaveLastValidPositionAndSize();
      EffectiveApplyModificationToIngameUI();
    }

    /// <summary>
    /// Returns a predefined amount list of CustomTouchUiElemData prefilled with data from device save
    /// </summary>
    protected virtual System.Collections.Generic.List<CustomizableTouchUiSaveElement> GetElementValuesFromSave()
    {
      return null;
    }

    /// <summary>
    /// Add the current customizableTouch modification to save file
    /// </summary>
    protected virtual void AddCurrentValuesToSave()
    {
    }

    /// <summary>
    /// Builds entries in customizableElements order, the same order LoadElementValuesFromSave reads
    /// them back, storing only the region width as size.
    /// </summary>
    protected System.Collections.Generic.List<CustomizableTouchUiSaveElement> GetElementsListToSave()
    {
      var saveData = new System.Collections.Generic.List<CustomizableTouchUiSaveElement>(customizableElements.Length);
      for (int i = 0; i < customizableElements.Length; i++)
      {
        var newElem = new CustomizableTouchUiSaveElement();
        newElem.xPos = customizableElements[i].customTouchElement.elementRect.anchoredPosition.x;
        newElem.yPos = customizableElements[i].customTouchElement.elementRect.anchoredPosition.y;
        newElem.size = customizableElements[i].customTouchElement.touchRegion.sizeDelta.x;

        saveData.Add(newElem);
      }

      return saveData;
    }        

    /// <summary>
    /// Opens the confirmation window and freezes editing until one of its callbacks clears
    /// disableUpdate; if no window comes back, nothing changes and editing stays live.
    /// </summary>
    public void ApplyModification()
    {
      if(disableUpdate)
      {
        return;
      }
      confirmWndComp = ConfirmWindow.InstantiateConfirmWindow(confirmationWindowPrefab, transform.parent, ConfirmWindow.ConfirmWindowType.ConfirmAndCancel);
      if (confirmWndComp)
      {
        confirmWndComp.ConfirmAction += ConfirmApplyModification;
        confirmWndComp.CancelAction += CancelApplyModification;
        confirmWndComp.SetText(confirmApplyTitleTerm, confirmApplyDescTerm);
        disableUpdate = true;
      }
    }

    /// <summary>
    /// Commits in order: the current layout becomes last valid, the in-game controls take it, then
    /// the save hook records it.
    /// </summary>
    void ConfirmApplyModification()
    {
      SaveLastValidPositionAndSize();
      EffectiveApplyModificationToIngameUI();
      AddCurrentValuesToSave();
      disableUpdate = false;
      onExitCustimizeMenu();
    }

    /// <summary>
    /// Puts the widgets back to the last valid layout and re-pushes it, so the in-game controls
    /// match what was last committed.
    /// </summary>
    void CancelApplyModification()
    {
      ResetLastValidePositionAndSize();
      EffectiveApplyModificationToIngameUI();
      disableUpdate = false;
      onExitCustimizeMenu();
    }

    /// <summary>
    /// Copies each widget's anchored position to all its associated buttons and its full
    /// touch-region size to all its associated zones.
    /// </summary>
    void EffectiveApplyModificationToIngameUI()
    {
      for (int i = 0; i < customizableElements.Length; i++)
      {
        for (int j = 0; j < customizableElements[i].associatedTouchButtons.Length; j++)
        {
          customizableElements[i].associatedTouchButtons[j].anchoredPosition =
            customizableElements[i].customTouchElement.elementRect.anchoredPosition;
        }

        for (int j = 0; j < customizableElements[i].associatedTouchZones.Length; j++)
        {
          customizableElements[i].associatedTouchZones[j].sizeDelta =
            customizableElements[i].customTouchElement.touchRegion.sizeDelta;
        }
      }
    }

    /// <summary>
    /// Uses the same confirmation flow as ApplyModification, but its callbacks do not call
    /// onExitCustimizeMenu.
    /// </summary>
    public void ResetToDefault()
    {
      if(disableUpdate)
      {
        return;
      }
      confirmWndComp = ConfirmWindow.InstantiateConfirmWindow(confirmationWindowPrefab, transform.parent, ConfirmWindow.ConfirmWindowType.ConfirmAndCancel);
      if (confirmWndComp)
      {
        confirmWndComp.ConfirmAction += ConfirmResetToDefault;
        confirmWndComp.CancelAction += CancelResetToDefault;
        confirmWndComp.SetText(confirmResetTitleTerm, confirmResetDescTerm);
        disableUpdate = true;
      }
    }

    /// <summary>
    /// Restores only the editor widgets; the in-game controls and the save change only when a later
    /// apply is confirmed.
    /// </summary>
    void ConfirmResetToDefault()
    {
      for (int i = 0; i < customizableElements.Length; i++)
      {
        customizableElements[i].customTouchElement.ResetToDefault();
      }

      disableUpdate = false;
    }

    void CancelResetToDefault()
    {
      disableUpdate = false;
    }

    #region Data
    #region Save Data

    /// <summary>
    /// One widget's saved anchored position and square size, matched to a widget by list index.
    /// </summary>
    [Serializable]
    public class CustomizableTouchUiSaveElement
    {
      public float xPos;
      public float yPos;
      public float size;
    }

    #endregion

    /// <summary>
    /// Links one editor widget to any number of in-game buttons, which take its position, and touch
    /// zones, which take its size; Init seeds the widget from the first of each.
    /// </summary>
    [Serializable]
    public class CustomizableTouchLink
    {
      public CustomizableTouchUiElement customTouchElement;
      [Space]
      public RectTransform[] associatedTouchButtons;
      public RectTransform[] associatedTouchZones;
    }
    #endregion
  }
}
