/*
 * Keeps a single active menu together with its keyboard or gamepad selection. ShowMenu hides the
 * current menu, activates the new one and selects a button, remembering the previous menu for
 * ShowLastMenu. Each frame, Update restores the last good selection when the event system's
 * selection is lost or inactive.
 */
using Magic.Helpers;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DralaLia
{
  public class MenuManager : SingletonNoEdit<MenuManager>
  {
    [HideInInspector] 
    public GameObject currentMenu;
    GameObject lastSelected;
    GameObject lastMenu;

    public void ShowMenu(GameObject menu)
    {
      // Reshowing the same menu keeps the older lastMenu, so ShowLastMenu does not lead back to
      // the same menu.
      if (currentMenu != menu)
      {
        lastMenu = currentMenu;
      }

      HideCurrentMenu();
      menu.SetActive(true);
      currentMenu = menu;
      SelectButton();
    }

    public void ShowLastMenu()
    {
      if (lastMenu != null)
      {
        ShowMenu(lastMenu);
      }
    }

    public void Update()
    {
      if (!EventSystem.current)
      {
        return;
      }

      if (currentMenu == null)
      {
        lastSelected = null;
        return;
      }

      var newSelected = EventSystem.current.currentSelectedGameObject;

      // SelectButton falls back to a selectable child of the menu when lastSelected is null or
      // inactive as well.
      if (newSelected == null || !newSelected.activeSelf || !newSelected.activeInHierarchy)
      {
        SelectButton(lastSelected);
      }
      else
      {
        lastSelected = newSelected;
      }

      return;
    }

    public void HideCurrentMenu()
    {
      if (currentMenu == null)
      {
        return;
      }

      currentMenu.SetActive(false);
      currentMenu = null;
      lastSelected = null;
      EventSystem.current.SetSelectedGameObject(null);
    }

    void SelectButton(GameObject button = null)
    {
      if (currentMenu == null)
      {
        return;
      }

      // With no usable button, the current selection is kept if ContainsCustom finds it among the
      // menu's selectables. Otherwise the first selectable child is chosen, or nothing if the menu
      // has none.
      if (button == null || !button.activeSelf || !button.activeInHierarchy)
      {
        var allSelectables = currentMenu.GetComponentsInChildren<Selectable>();
        var firstSelectable = allSelectables.FirstOrDefault();
        var actualSelectable = EventSystem.current.currentSelectedGameObject
          ? EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>()
          : null;

        if (actualSelectable == null || !allSelectables.ContainsCustom(actualSelectable))
        {
          button = firstSelectable != null ? firstSelectable.gameObject : null;
        }
      }

      if (button != null)
      {
        // Clearing first forces a fresh selection, because the event system ignores a request to
        // select the object already selected.
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(button);
      }
    }
  }
}
