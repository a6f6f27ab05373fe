/*
 * Shows a titled list of text buttons. Initialize hands the per-item action factory to the auto
 * list before filling it, and RefreshDisplay redraws the list after the base window refresh.
 */
using System;
using Infrastructure;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RalsaNo
{
    public class TextButtonListPanelScript : WindowPanelBaseScript
    {
		[SerializeField]
		private TextButtonAutoListScript autolist;

		public void Initialize(string title, IContainer<ITextSlabContent> contents, Func<ITextSlabContent, UnityActions> actionsGetter)
		{
			Initialize(title);
			autolist.getActions = actionsGetter;
			autolist.Initialize(contents);
		}

		protected override void RefreshDisplay()
		{
			base.RefreshDisplay();
			autolist.ResetDisplay();
		}
	}
}
