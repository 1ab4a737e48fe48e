/*
 * Supplies the tab buttons and binding rows of a key-binding screen, plus the asset listing which
 * actions appear there. Tab buttons pass their press to KeyBindingsUI to switch the player or the
 * control type. They also switch their highlight objects and text colour on or off. A binding row
 * finds the Rewired element map bound to its action for the row's controller type. It hands that
 * map to KeyBindingsUI.ChangeInput, along with the last active joystick's map and the first
 * keyboard and mouse maps.
 */
using I2.Loc;
using Rewired;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaLia
{
	public class KeyBindingButtonElement : MonoBehaviour
	{
		public enum ButtonType
		{
			ChangePlayer,
			ChangeController
		};

		public ButtonType type;
		public KeyBindingsUI KeyBindings { get; set; }
		public Button button;
		public Text text;
		public TextMeshProUGUI tmpText;
		public GameObject[] toEnableWhenSelected;

		[Header("Color")]
		public Color selectColor;
		public Color unselectColor;

		/// <summary>
		/// The id is forwarded unchanged, and its meaning depends on type. KeyBindings must be
		/// assigned first, or the call throws a NullReferenceException.
		/// </summary>
		public void OnButtonPressed(int id)
		{
			switch (type)
			{
				case ButtonType.ChangePlayer:
					KeyBindings.ChangeCurrentPlayer(id);

					break;
				case ButtonType.ChangeController:
					KeyBindings.ChangeControlType(id);

					break;
				default:
					break;
			}
		}

		/// <summary>
		/// toEnableWhenSelected must be non-null. text and tmpText are tested with Unity's implicit
		/// bool, so either one may be left unassigned.
		/// </summary>
		public void Select()
		{
			for (int i = 0; i < toEnableWhenSelected.Length; i++)
			{
				toEnableWhenSelected[i].SetActive(true);
			}

			if (text)
			{
				text.color = selectColor;
			}
			if (tmpText)
			{
				tmpText.color = selectColor;
			}
		}

		public void UnSelect()
		{
			for (int i = 0; i < toEnableWhenSelected.Length; i++)
			{
				toEnableWhenSelected[i].SetActive(false);
			}

			if (text)
			{
				text.color = unselectColor;
			}
			if (tmpText)
			{
				tmpText.color = unselectColor;
			}
		}
	}

	public class KeyBindingElement : MonoBehaviour, UnityEngine.EventSystems.ISelectHandler
	{
		public KeyBindingsUI KeyBindingsManager { get; set; }
		public Localize actionText;
		public ChangeImgDependingOnDevice changeImgCmp;
		public Selectable selectable;

		/// <summary>
		/// changeImgCmp is optional here, but Refresh, ChangeInput and the lookup helpers
		/// dereference it without a check.
		/// </summary>
		public void Start()
		{
			if (changeImgCmp)
			{
				changeImgCmp.forceUseControllerType = true;
			}
		}

		public void Refresh(bool anyPlayer = false)
		{
			changeImgCmp.Refresh(true, anyPlayer);
		}

		/// <summary>
		/// Does nothing while no manager is assigned.
		/// </summary>
		public void ChangeInput()
		{
			if (KeyBindingsManager == null)
			{
				return;
			}

			List<ControllerMap> joystickControllerMaps = GetJoystickControllerMap();
			ActionElementMap actionElementMap = GetActionElement(joystickControllerMaps);
			// When no bound element is found, this falls back to the active joystick's first map.
			// It is null if that list is empty.
			ControllerMap controllerMap = actionElementMap != null ? actionElementMap.controllerMap : joystickControllerMaps?.FirstOrDefault();
			
			KeyBindingsManager.ChangeInput(changeImgCmp, actionElementMap, controllerMap, GetKeyboardControllerMap(), GetMouseControllerMap());
		}

		/// <summary>
		/// Keyboard rows take the first keyboard entry with a non-zero element identifier, or for
		/// axes the entry whose pole matches axisContribution. Joystick button rows search the
		/// active joystick's maps in order and then any joystick. Joystick axis rows match the pole
		/// on the active joystick, or on any joystick if it has no maps. Other controller types
		/// return null.
		/// </summary>
		private ActionElementMap GetActionElement(List<ControllerMap> controllerMaps)
		{
			ActionElementMap actionElementMap = null;

			if (changeImgCmp.controllerType == ControllerType.Keyboard)
			{
				if (!changeImgCmp.isAxis)
				{
					foreach (var buttonMap in changeImgCmp.InputPlayer.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, changeImgCmp.ActionNeeded))
					{
						if (buttonMap.elementIdentifierId != 0)
						{
							actionElementMap = buttonMap;
							break;
						}
					}
				}
				else
				{
					foreach (var buttonMap in changeImgCmp.InputPlayer.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, changeImgCmp.ActionNeeded))
					{
						if (buttonMap.axisContribution == changeImgCmp.axisContribution)
						{
							actionElementMap = buttonMap;
							break;
						}
					}
				}

				// If no usable keyboard entry exists, the mouse is tried instead. For example, an
				// axis row whose matching keyboard entry has elementIdentifierId 0 resolves to the
				// first mouse element for the action.
				if (actionElementMap == null || actionElementMap.elementIdentifierId == 0)
				{
					actionElementMap = changeImgCmp.InputPlayer.controllers.maps.GetFirstElementMapWithAction(ControllerType.Mouse, changeImgCmp.ActionNeeded);
				}
			}
			else if (changeImgCmp.controllerType == ControllerType.Joystick)
			{
				if (!changeImgCmp.isAxis)
				{
					if (controllerMaps != null && controllerMaps.Count > 0)
					{
						for (int i = 0; i < controllerMaps.Count; i++)
						{
							actionElementMap = controllerMaps[i].GetFirstButtonMapWithAction(changeImgCmp.ActionNeeded);

							if (actionElementMap != null)
							{
								break;
							}
						}

						if (actionElementMap == null)
						{
							actionElementMap = changeImgCmp.InputPlayer.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, changeImgCmp.ActionNeeded);
						}
					}
					else
					{
						actionElementMap = changeImgCmp.InputPlayer.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, changeImgCmp.ActionNeeded);
					}
				}
				else
				{
					if (controllerMaps == null || controllerMaps.Count <= 0)
					{
						foreach (var axisMap in changeImgCmp.InputPlayer.controllers.maps.ElementMapsWithAction(ControllerType.Joystick, changeImgCmp.ActionNeeded))
						{
							if (axisMap.axisContribution == changeImgCmp.axisContribution)
							{
								actionElementMap = axisMap;
								break;
							}
						}
					}
					else
					{
						// Only the first map's controller is queried, because every map in the
						// list was filtered to the same controller id.
						foreach (var axisMap in changeImgCmp.InputPlayer.controllers.maps.ElementMapsWithAction(controllerMaps.First().controller, changeImgCmp.ActionNeeded))
						{
							if (axisMap.axisContribution == changeImgCmp.axisContribution)
							{
								actionElementMap = axisMap;
								break;
							}
						}
					}
				}
			}

			return actionElementMap;
		}

		/// <summary>
		/// The result is an empty list, not null, when no joystick map matches the last active
		/// controller's id.
		/// </summary>
		private List<ControllerMap> GetJoystickControllerMap()
		{
			List<ControllerMap> availableControllerMap = new List<ControllerMap>();

			foreach (var m in changeImgCmp.InputPlayer.controllers.maps.GetAllMaps())
			{
				if (m.controllerType == ControllerType.Joystick && m.controller.id == changeImgCmp.InputPlayer.controllers.GetLastActiveController().id)
				{
					availableControllerMap.Add(m);
				}
			}

			return availableControllerMap;
		}

		/// <summary>
		/// Returns the first keyboard map in GetAllMaps order, or null if there is none.
		/// GetMouseControllerMap does the same for the mouse.
		/// </summary>
		private ControllerMap GetKeyboardControllerMap()
		{
			foreach (var m in changeImgCmp.InputPlayer.controllers.maps.GetAllMaps())
			{
				if (m.controllerType == ControllerType.Keyboard)
				{
					return m;
				}
			}

			return null;
		}

		private ControllerMap GetMouseControllerMap()
		{
			foreach (var m in changeImgCmp.InputPlayer.controllers.maps.GetAllMaps())
			{
				if (m.controllerType == ControllerType.Mouse)
				{
					return m;
				}
			}

			return null;
		}

		public virtual void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
		{

		}
	}

	public class KeyBindingsInfosData : Sirenix.OdinInspector.SerializedScriptableObject
	{
		/// <summary>
		/// NonSerialized keeps Unity's serializer off this field, so only Odin stores it, including
		/// the abstract KeyBindingElementInfo subclasses nested inside.
		/// </summary>
		[Sirenix.Serialization.OdinSerialize, System.NonSerialized]
		public List<KeyBindingElementsGroup> keyBindingsGroup = new List<KeyBindingElementsGroup>();

		[System.Serializable]
		public abstract class KeyBindingElementInfo
		{
			public abstract int ActionID { get; }
			public KeyBindingElement Element { get; set; }

			[Magic.Helpers.I2Term]
			public string actionTextTerm;

			/// <summary>
			/// The translation is looked up on every read, so it follows the current language.
			/// </summary>
			public string KeyName { get => LocalizationManager.GetTermTranslation(actionTextTerm); }

			public int actionCategory;

			public bool isAxis;
			public Pole axisContribution;
		}

		[System.Serializable]
		public class KeyBindingElementsGroup
		{
			[Magic.Helpers.I2Term]
			public string groupName;

			public bool isUserModifiable;

			[Sirenix.Serialization.OdinSerialize]
			public List<KeyBindingElementInfo> keyBindingsElementsInfo = new List<KeyBindingElementInfo>();

			public Color listfirstColor = new Color(0.8f, 0.97f, 0.94f);
			public Color listSecondColor = new Color(1f, 0.98f, 0.73f);

			private void BeginDrawListElement(int index)
			{
				// Alternates row tints: even indices get listfirstColor and odd ones get
				// listSecondColor. EndDrawListElement resets to white so later GUI is not tinted.
				UnityEngine.GUI.backgroundColor = index % 2 == 0 ? listfirstColor : listSecondColor;
			}

			private void EndDrawListElement(int index)
			{
				UnityEngine.GUI.backgroundColor = Color.white;
			}
		}
	}
}
