/*
 * Pools notification elements and stacks them on screen. Awake creates initialElement inactive
 * instances, AddNotification takes one from the queue (instantiating another when it is empty),
 * shows it and offsets it by its slot in the stack, and the element's IsHiding event sends it back
 * to the queue. notificationCount picks the slot and is reset only when no element is shown or on
 * ClearNotification. The module itself is displayed while any element is current and hidden
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using DralaLia;
using System.Collections.Generic;

namespace DralaLia
{
	public class InGameNotificationUI : UIModule
	{
		public InGameNotificationUIData data;
		public int initialElement=5;
		/// <summary>
		/// Inactive elements ready for reuse; the list below holds the ones currently shown.
		/// </summary>
		private Queue<InGameNotificationElement> availableNotifElements=new Queue<InGameNotificationElement>(10);
		private List<InGameNotificationElement> currentNotifElements=new List<InGameNotificationElement>(10);

		public Transform elementsFolder;
		public GameObject elementPrefab;

        private int notificationCount;

		public override void Awake ()
		{
			base.Awake();

			for(int i=0; i<initialElement; i++)
			{AddNewNotificationElementPrefab();}

			// Starts hidden; EnableDisableIfNeeded shows it with the first notification.
			HideUI(true);
		}

		private void AddNewNotificationElementPrefab()
		{
			GameObject go=Instantiate(elementPrefab,elementsFolder);
			InGameNotificationElement element=go.GetComponent<InGameNotificationElement>();
			go.SetActive(false);
			availableNotifElements.Enqueue(element);
		}

		public virtual void AddNotification(Sprite notifImage, string notifText)
		{
			if(availableNotifElements.Count==0)
			{AddNewNotificationElementPrefab();}

			InGameNotificationElement toDisplay=availableNotifElements.Dequeue();
            toDisplay.DisplayNotification(notifImage, notifText,this);
            // Placed after DisplayNotification: DisplayUI puts back the rect the module had when it was hidden.
            toDisplay.rectTransform.anchoredPosition = new Vector2(0, data.notificationOffset * notificationCount * (data.direction == InGameNotificationUIData.StackDirection.Downward ? -1 : 1));
			// ElementHide removes this handler again, so a reused element never carries two
			// subscriptions.
			toDisplay.IsHiding+=ElementHide;
			currentNotifElements.Add(toDisplay);
            // Incremented after positioning, so the first element sits at 0 and the third, with
            // offset 40 and Downward, at y -80.
            notificationCount++;

            EnableDisableIfNeeded();
		}

		private void ElementHide(InGameNotificationElement elmt)
		{
			currentNotifElements.Remove(elmt);
            // The stack restarts only once it is empty, so a new element never lands on a shown one.
            if (currentNotifElements.Count == 0)
                notificationCount = 0;
            elmt.IsHiding-=ElementHide;
			availableNotifElements.Enqueue(elmt);

            EnableDisableIfNeeded();
		}

		public virtual void ClearNotification()
		{
			// HideUI raises IsHiding, whose ElementHide takes the element out of the list and queues it again.
			for(int i=currentNotifElements.Count-1; i>=0; i--)
			{
                // Walking backwards keeps indices valid while ElementHide removes entries during
                // the loop.
                currentNotifElements[i].HideUI(true);
			}
			currentNotifElements.Clear();
            notificationCount = 0;

			EnableDisableIfNeeded();
		}

		private void EnableDisableIfNeeded()
		{
			if(currentNotifElements.Count>0)
			{
				if(!IsDisplay)
				{
					DisplayUI(true);
				}
			}else{
				if(IsDisplay)
				{
					HideUI(true);
				}
			}
		}
	}
}
