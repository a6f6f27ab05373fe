/*
 * Builds a category button and a HudSpecificBuildCategoryManager for every
 * ConstructionCategoryType. All managers share the buildOptionsButtons and buildInfo panels, and
 * only currentCategoryManager is open at a time. Selecting a category opens its manager and moves
 * the previous and next category key shortcuts to its neighbours. Simulate watches for build mode
 * ending so it can clear the info panel and the selection, and construction-type change events
 * refresh the "unseen" markers. Keys for copying the building under the mouse and for building
 * rails jump straight to a specific construction.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
	public class HudConstructionMenusScript : MonoBehaviour
	{
		public static HudConstructionMenusScript Instance { get; protected set; }
		/// <summary>
		/// Open means the category button panel is active in the hierarchy.
		/// </summary>
		public bool IsOpen => buildCategoriesButtons.gameObject.activeInHierarchy;
		public bool HasUnseen { get; protected set; }

		[SerializeField] protected ButtonsPanelScript buildCategoriesButtons;
		[SerializeField] protected ButtonsPanelScript buildOptionsButtons;
		[SerializeField] protected HudBuildInfoScript buildInfo;

		protected SystemsManager systemsManager;
		protected HudSpecificBuildCategoryManager currentCategoryManager;
		protected HudSpecificBuildCategoryManager lastCategoryManager;
		protected Dictionary<ConstructionCategoryType, HudButtonData> categoryButtons;
		protected Dictionary<ConstructionCategoryType, HudSpecificBuildCategoryManager> categoryManagers;

		/// <summary>
		/// The categories whose buttons currently hold BuildPrevCat and BuildNextCat. They are null
		/// until the first MarkSelected.
		/// </summary>
		protected ConstructionCategoryType prevShortcutCat;
		protected ConstructionCategoryType nextShortcutCat;

		protected bool wasBuildModeOpen;

		protected void OnDestroy()
		{
			if (systemsManager?.PubsubManager != null) systemsManager.PubsubManager.onConstructionTypeChanged -= OnConstructionChanged;
		}
		public void Initialize(SystemsManager systemsManager)
		{
			this.systemsManager = systemsManager;
			Instance = this;
			categoryButtons = new Dictionary<ConstructionCategoryType, HudButtonData>();
			categoryManagers = new Dictionary<ConstructionCategoryType, HudSpecificBuildCategoryManager>();
			foreach (var entity in TypesManager.Instance.GetAllEntities<ConstructionCategoryType>())
			{
				categoryButtons.Add(entity, GetBuildCategoryButtonData(entity));
				categoryManagers.Add(entity, CreateCategoryManager(entity));
			}

			// Runs before the panel is initialized, so each button's data already carries its
			// unseen overlay sprite.
			UpdateSeenButtons();

			buildCategoriesButtons.Initialize(categoryButtons.Values);
			systemsManager.PubsubManager.onConstructionTypeChanged += OnConstructionChanged;
			CloseBuildMode();

			buildInfo.Close();

			OpenCategory(categoryManagers.Keys.First(), false);
			systemsManager.InputManager.RegisterKeyPressed(KeyId.CopyBuilding, OpenCopyBuild);
			systemsManager.InputManager.RegisterKeyPressed(KeyId.BuildRails, OpenBuildRails);
		}

		public void OpenCategory(ConstructionCategoryType category, bool selectDefault)
		{
			var newCategoryManager = categoryManagers[category];

			if (currentCategoryManager != null)
			{
				currentCategoryManager.Close();
				currentCategoryManager = null;
			}

			// Cleared so a build mode active before the switch does not trigger CloseBuildMode on
			// the next Simulate; only an open-then-closed transition seen afterwards does.
			wasBuildModeOpen = false;

			currentCategoryManager = newCategoryManager;
			newCategoryManager.Open(selectDefault);
			MarkSelected(category);
		}

		public void Refresh()
		{
			UpdateSeenButtons();
			currentCategoryManager?.Refresh(true);
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			var open = systemsManager?.BuildManager?.IsBuildModeActivew == true;
			// Acts only on the transition from open to closed, not every frame while closed.
			if (open == false && wasBuildModeOpen) CloseBuildMode();
			wasBuildModeOpen = open;
		}

		public void OpenSpecificBuild(ConstructionType construction)
		{
			CloseBuildMode();

			// Does nothing while the menus are closed. Otherwise the category button's onClick
			// runs OpenCategory before the specific construction is opened.
			if (!IsOpen) return;
			var category = construction.Category;
			categoryButtons[category].onClick();
			categoryManagers[category].OpenSpecificBuild(construction);
		}

		public void Open()
		{
			buildCategoriesButtons.Open();

			if (currentCategoryManager != null)
			{
				currentCategoryManager.Open(false);
				MarkSelected(currentCategoryManager.Category);
			}
		}

		public void Close()
		{
			CloseBuildMode();
			buildCategoriesButtons.Close();
			currentCategoryManager?.Close();
		}

		protected void OpenCopyBuild()
		{
			var mouseGridPos = InputManager.Instance.GetMapMousePosition().ToGridPosition();

			foreach (var obj in SystemsManager.Instance.MapManager.CityMap.ObjectsManager.GetObjectsInTile(mouseGridPos))
			{
				// Every matching object other than the city tile calls OpenSpecificBuild in turn,
				// so with several matches each call replaces the previous one.
				if (obj.Type.Key != "citytile")
				{
					var constType = obj.Type.GetConstruction();
					if (constType != null && systemsManager.BuildManager.IsConstructionAvailable(constType))
					{
						OpenSpecificBuild(constType);
					}
				}
			}
		}

		protected void OpenBuildRails()
		{
			var construction = TypesManager.GetByKeyWithNull<ConstructionType>(ConfigConstants.ObjectRails);
			OpenSpecificBuild(construction);
		}

		protected HudSpecificBuildCategoryManager CreateCategoryManager(ConstructionCategoryType category)
		{
			var manager = new HudSpecificBuildCategoryManager();
			manager.Initialize(category, buildOptionsButtons, buildInfo, systemsManager);
			return manager;
		}

		protected HudButtonData GetBuildCategoryButtonData(ConstructionCategoryType category)
		{
			return new HudButtonData()
			{
				sprite = category.Icon,
				hoverText = category.Hover,
				onClick = () => { OpenCategory(category, false); },
				highlightId = "build_cat_" + category.Key
			};
		}

		protected void MarkSelected(ConstructionCategoryType category)
		{
			buildCategoriesButtons.MarkSelected(categoryButtons[category]);
			// Clears the old neighbours' keys before assigning new ones, so only two buttons hold
			// these shortcuts.
			if (prevShortcutCat != null)
			{
				categoryButtons[prevShortcutCat].shortcutKey = KeyId.NA;
				categoryButtons[nextShortcutCat].shortcutKey = KeyId.NA;
			}
			// Example: with categories A, B and C, selecting A makes C previous and B next. With
			// one category, both are that category itself.
			GetCategoryNeighbors(category, out prevShortcutCat, out nextShortcutCat);
			categoryButtons[prevShortcutCat].shortcutKey = KeyId.BuildPrevCat;
			categoryButtons[nextShortcutCat].shortcutKey = KeyId.BuildNextCat;
			// Rebuilds the buttons' shortcut labels and registrations after shortcutKey was
			// changed in their data.
			buildCategoriesButtons.RefreshShortcuts();
		}

		protected void UpdateSeenButtons()
		{
			HasUnseen = false;
			foreach (var pair in categoryButtons)
			{
				var man = categoryManagers[pair.Key];
				man.UpdateUnseen();
				// HasUnseen ends up true if any category manager reports unseen constructions.
				HasUnseen |= man.HasUnseen;
				pair.Value.onTopSprite = man.HasUnseen ? Utils.GetSprite("Sprites/Buttons", "new_construction_category") : null;
			}

			buildCategoriesButtons.Refresh();
		}

		public void CloseBuildMode()
		{
			buildInfo.Close();
			buildOptionsButtons.MarkSelected(null);
		}

		protected void OnConstructionChanged()
		{
			Refresh();
		}

		void GetCategoryNeighbors(ConstructionCategoryType middle, out ConstructionCategoryType prev, out ConstructionCategoryType next)
		{
			var entities = categoryManagers.Keys.ToList();
			var middleI = entities.IndexOf(middle);
			// Indices wrap at both ends of the key list.
			prev = entities[(middleI - 1 >= 0) ? middleI - 1 : entities.Count - 1];
			next = entities[(middleI + 1 < entities.Count) ? middleI + 1 : 0];
		}
	}
}
