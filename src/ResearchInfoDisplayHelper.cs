/*
 * Builds one research subject's info panel as a list of display-builder widgets and handles the
 * panel's buttons. DoDisplay stores the subject in selectedSubject, which the button handlers read
 * later, so they always act on the last subject shown. A locked subject gets an unlock button,
 * with its start costs listed if it has any. An unlocked subject that is not current, not complete
 * and has its prerequisites met gets a button to make it the active research. After either action
 * the owner's refreshSelected callback redraws the view.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Shared class for the influence window and tutorial window. Used to display the research info
	/// </summary>
	public class ResearchInfoDisplayHelper
	{

		protected ResearchManager researchManager;
		protected ResearchType selectedSubject;
		protected Action refreshSelected;

		protected ItemType researchItem;

		public ResearchInfoDisplayHelper(ResearchManager researchManager, Action refreshSelected)
		{
			this.researchManager = researchManager;
			this.refreshSelected = refreshSelected;
			researchItem = TypesManager.Instance.GetByKey<ItemType>("research-points");
		}

		public void DoDisplay(DisplayBuilderScript displayBuilder, ResearchType subject)
		{
			selectedSubject = subject;

			bool unlocked = researchManager.IsResearchUnlocked(subject);

			var list = new List<DisplayBuilderWidgetData>();
			list.AddTitleCentered(subject.Name, false);
			list.AddSubtitle(TextUtils.GetText("windows.research.unlocks"), false);
			list.AddText(GetUnlocksTexts(subject), false);
			list.AddSeparator();
			list.AddSubtitle(TextUtils.GetText("windows.research.researchcosts"), false);
			Inventory inventory = new Inventory();
			// A throwaway inventory holding the adjusted research-point cost lets the cost reuse
			// the item-list widget.
			inventory.AddItem(researchItem, researchManager.GetAdjustedResearchCosts(subject));
			list.AddItemList(inventory);
			if (!unlocked)
			{
				if (subject.StartCosts != null && !subject.StartCosts.IsEmpty)
				{
					list.AddSeparator();
					list.AddSubtitle(TextUtils.GetText("windows.research.startupcosts"), false);
					// Start costs are listed alongside the shared inventory.
					list.AddCostsAndCreateCostsContainer(subject.StartCosts, GameUtils.SharedInventory, false, "HoverWidgetItemListPrefab");
				}
				list.AddSeparator();
				list.AddButton(UnlockResearch, TextUtils.GetText("windows.research.unlockbutton"));
			}
			else if (researchManager.CurrentResearch != subject && !researchManager.IsResearchComplete(subject) && researchManager.ArePrereqsMet(subject))
			{
				// Reached only for unlocked subjects, so the two buttons never appear together.
				list.AddSeparator();
				list.AddButton(SetActiveResearch, TextUtils.GetText("windows.research.performbutton"));
			}

			displayBuilder.Initialize(list);
		}

		protected void SetActiveResearch()
		{
			bool unlocked = researchManager.IsResearchUnlocked(selectedSubject);
			if (!unlocked)
			{
				Utils.LogException("Trying to activate research without unlocking first. Shouldn't happen.");
				// Falls back to unlocking, which pays the start costs; if the subject is still
				// locked, for example because the costs can't be paid, nothing is queued.
				UnlockResearch();
				unlocked = researchManager.IsResearchUnlocked(selectedSubject);
				if (!unlocked)
				{
					return;
				}
			}
			researchManager.SetQueue(selectedSubject);
			refreshSelected();
		}

		protected void UnlockResearch()
		{
			// Unlocks only when the costs were removed, but refreshes either way so the panel
			// shows the outcome.
			if (GameUtils.RemoveCostsOrShowError(selectedSubject.StartCosts))
			{
				researchManager.UnlockResearch(selectedSubject);
			}
			refreshSelected();
		}

		protected string GetUnlocksTexts(ResearchType subject)
		{
            return subject.Modifiers.DescWithUnlocks;
		}
	}
}
