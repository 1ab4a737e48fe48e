/*
 * Shows the save indicator while SaveManager saves and keeps it up for at least minDisplayDuration
 * seconds. OnSaveBegin displays it and restarts the timer; OnSaveEnd hides it at once if the timer
 * has run out, otherwise it sets needToHide for Update to hide it when the timer drops below zero.
 */
using UnityEngine;
using DralaLia;

namespace DralaLia
{
	public class SaveIndicatorUI : UIModule
	{
		public float minDisplayDuration = 1.0f;
		private float timer;
		private bool needToHide;

		public override void Start()
		{
			base.Start();

			if (SaveManager.singleton)
			{
				SaveManager.singleton.OnSaveBegin += OnSaveBegin;
				SaveManager.singleton.OnSaveDone += OnSaveEnd;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (SaveManager.singleton)
			{
				SaveManager.singleton.OnSaveBegin -= OnSaveBegin;
				SaveManager.singleton.OnSaveDone -= OnSaveEnd;
			}
		}

		protected void OnSaveBegin()
		{
			DisplayUI(false);
			timer = minDisplayDuration;
			needToHide = false;
		}

		protected void OnSaveEnd()
		{
			if (timer < 0.0f)
			{
				HideUI(false);
			}
			else
			{
				needToHide = true;
			}
		}

		public void Update()
		{
			if (timer > 0.0f)
			{
				// Unscaled time keeps the countdown running while timeScale is 0.
				timer -= Time.unscaledDeltaTime;
			}

			if (needToHide && timer < 0.0f)
			{
				HideUI(false);
				needToHide = false;
			}
		}
	}
}
