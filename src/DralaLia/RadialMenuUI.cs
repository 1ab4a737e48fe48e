/*
 * Abstract radial selector driven each frame while inputEnable is set. A subclass reports a
 * direction angle, the arrow rotates to it, and the active button whose angleBounds contain the
 * angle becomes selected. Validate on a selected button passes its index to onButtonPress and
 * hides the menu; cancel only hides it. DisplayUI and HideUI switch input on and off.
 */
using System;
using System.Collections.Generic;
using TMPro;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace DralaLia
{
	public abstract class RadialMenuUI : UIModule
	{
		//Arrow
		public RectTransform arrow;
		//Buttons
		public Transform buttonFolder;
		public List<RadialMenuButton> buttons;
		//Action
		public bool inputEnable;
		public Action<int> onButtonPress;

		public TextMeshProUGUI centralText;
		public Localize centralTextLocalize;

		//Angle
		protected float currentArrowAngle;
		/// <summary>
		/// -1 means no button is selected.
		/// </summary>
		protected int currentSelectedButtonIndex;

		public override void DisplayUI(bool instant=true)
		{
            base.DisplayUI(instant);
			inputEnable=true;
		}

		public override void HideUI(bool instant=true)
		{
			// Cleared before the base hide so Update stops reading input at once.
			inputEnable=false;
			base.HideUI(instant);
        }

		//Unity
		public void Update()
		{
			if(inputEnable)
			{
				//Arrow movement
				float angle=0;
				if(GetArrowDirection(ref angle))
				{
					// Folds negative angles into 0–360, e.g. -90 becomes 270, to match the button
					// bounds.
					if(angle<0)
					{angle=360+angle;}

					arrow.localEulerAngles=new Vector3(0,0,angle);
					currentArrowAngle=angle;
				}

				//Update button selection
				int selectedButtonIndex=-1;
				for(int i=0; i<buttons.Count; i++)
				{
					// Bounds are half-open [x, y); if ranges overlap, the last matching button
					// wins. When no direction is reported, the previous angle is reused.
					if(buttons[i].gameObject.activeSelf && currentArrowAngle>=buttons[i].angleBounds.x && currentArrowAngle<buttons[i].angleBounds.y)
					{
						selectedButtonIndex=i;
					}
				}
				if(selectedButtonIndex!=-1)
				{
					SelectButton(selectedButtonIndex);
				}else{
					if(currentSelectedButtonIndex!=-1)
					{
						buttons[currentSelectedButtonIndex].UnselectButton();
						currentSelectedButtonIndex=-1;
					}
				}

				//Check input press
				if(IsPushingValidate() && currentSelectedButtonIndex!=-1)
				{
					PushButton(currentSelectedButtonIndex);
				}else{
					if(IsPushingCancel())
					{
						HideUI(false);
					}
				}
			}
		}

		protected abstract bool IsPushingValidate();
		protected abstract bool IsPushingCancel();

        protected abstract bool GetArrowDirection(ref float angleDirection);

        protected virtual void SelectButton(int buttonIndex)
		{
			if(currentSelectedButtonIndex!=-1)
			{
				// Reselecting the same button skips the unselect; SelectButton on it still runs
				// every frame.
				if(buttons[currentSelectedButtonIndex]!=buttons[buttonIndex])
				{
					buttons[currentSelectedButtonIndex].UnselectButton();
					currentSelectedButtonIndex=-1;
				}
			}
			currentSelectedButtonIndex=buttonIndex;
			buttons[currentSelectedButtonIndex].SelectButton();
		}

		protected virtual void PushButton(int buttonIndex)
		{
			if(onButtonPress!=null)
			{onButtonPress(buttonIndex);}
			HideUI(false);
		}
	}
}
