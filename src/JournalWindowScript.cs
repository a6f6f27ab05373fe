/*
 * Journal window with two tabs that filter the same mission list into tutorial and story missions.
 * Each tab switch clears the selection and rebuilds the list from the mission system's completed
 * and active missions. Clicking a mission selects it and marks its slab. RefreshSelected then
 * fills the display builder with the mission's title, texts, media and an optional dialogue
 * button. RefreshDisplay reads missionsSystem, so Initialize sets it before its first refresh
 * through ShowTutorials.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.Events;

namespace RalsaNo
{
	public class JournalWindowScript : WindowPanelBaseScript
	{
		public MissionType SelectedMission
		{
			get
			{
				return this.selectedMission;
			}
		}

		public void Initialize(MissionSystem missionsSystem)
		{
			base.Initialize("general.journal".GetText(Array.Empty<object>()));
			this.tabs.Initialize(new TabsManagerScript.TabData[]
			{
				new TabsManagerScript.TabData
				{
					title = "windows.journal.tutorial-tab".GetText(Array.Empty<object>()),
					onSelect = new Action(this.ShowTutorials)
				},
				new TabsManagerScript.TabData
				{
					title = "windows.journal.story-tab".GetText(Array.Empty<object>()),
					onSelect = new Action(this.ShowStory)
				}
			}, 0);
			this.missionsSystem = missionsSystem;
			// Every list entry is cast to MissionType, here and in both tab filters, so the list
			// must hold only missions.
			this.missionsList.getActions = (ITextSlabContent x) => new UnityActions
			{
				onClick = delegate()
				{
					this.SelectTutorialMission((MissionType)x);
				}
			};
			this.ShowTutorials();
			// Forgets the previously marked slab once the list has been rebuilt.
			this.lastSelected = null;
		}

		public void SelectTutorialMission(MissionType mission)
		{
			this.selectedMission = mission;
			// GetSlab may return nothing or a slab that is not selectable. In that case only the
			// previous mark is cleared, and the details still refresh.
			SelectableTextSlabScript selectableTextSlabScript = this.missionsList.GetSlab(mission) as SelectableTextSlabScript;
			if (this.lastSelected != null)
			{
				this.lastSelected.SetSelected(false);
				this.lastSelected = null;
			}
			if (selectableTextSlabScript != null)
			{
				selectableTextSlabScript.SetSelected(true);
				this.lastSelected = selectableTextSlabScript;
			}
			this.RefreshSelected();
		}

		/// <summary>
		/// Applies the tutorial filter first so the mission can appear in the list; the tabs
		/// manager itself is not switched here.
		/// </summary>
		public void OpenTutorial(string tutorialId)
		{
			this.ShowTutorials();
			this.SelectTutorialMission(TypesManager.Instance.GetByKey<MissionType>(tutorialId));
		}

		protected void ShowTutorials()
		{
			this.missionsList.shouldShow = ((ITextSlabContent x) => ((MissionType)x).IsTutorial);
			this.selectedMission = null;
			this.RefreshDisplay();
		}

		protected void ShowStory()
		{
			this.missionsList.shouldShow = ((ITextSlabContent x) => !((MissionType)x).IsTutorial);
			this.selectedMission = null;
			this.RefreshDisplay();
		}

		protected override void RefreshDisplay()
		{
			base.RefreshDisplay();
			// Completed missions are added first and active ones after them.
			MyContainer<ITextSlabContent> myContainer = new MyContainer<ITextSlabContent>(this.missionsSystem.CompletedMissions);
			myContainer.Add(this.missionsSystem.ActiveMissions);
			this.missionsList.Initialize(myContainer);
			this.missionsList.ResetDisplay();
			this.RefreshSelected();
		}

		protected void RefreshSelected()
		{
			if (this.selectedMission == null)
			{
				this.displayBuilder.gameObject.SetActive(false);
				return;
			}
			this.displayBuilder.gameObject.SetActive(true);
			List<DisplayBuilderWidgetData> list = new List<DisplayBuilderWidgetData>();
			list.AddTitleCentered(this.selectedMission.Title, false);
			foreach (TextWithVideoOrImage textWithVideoOrImage in this.selectedMission.MisionTexts)
			{
				list.AddText(textWithVideoOrImage.text, false);
				// A video takes precedence over an image, and each shown media item is followed by
				// a separator.
				if (!string.IsNullOrEmpty(textWithVideoOrImage.video))
				{
					list.AddFullSizeVideo(textWithVideoOrImage.video);
					list.AddSeparator(0f);
				}
				else if (!string.IsNullOrEmpty(textWithVideoOrImage.image))
				{
					list.AddFullSizeImageTexture(textWithVideoOrImage.image);
					list.AddSeparator(0f);
				}
			}
			// The dialogue button appears only when the mission has at least one DialogBefore
			// entry.
			if (this.selectedMission.DialogBefore != null && this.selectedMission.DialogBefore.Count > 0)
			{
				list.AddButton(delegate()
				{
					MissionSystem.ShowDialogue(this.selectedMission);
				}, "windows.journal.button-show-dialogue".GetText(Array.Empty<object>()), null, true);
			}
			this.displayBuilder.Initialize(list);
		}

		[SerializeField]
		protected TabsManagerScript tabs;

		[SerializeField]
		protected TextButtonAutoListScript missionsList;

		[SerializeField]
		protected DisplayBuilderScript displayBuilder;

		protected MissionSystem missionsSystem;

		protected MissionType selectedMission;

		protected int selectedTab = -1;

		protected List<TabButtonSlabScript> tabButtons;

		protected SelectableTextSlabScript lastSelected;
	}
}
