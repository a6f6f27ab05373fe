/*
 * Shows one building as a row of the buildings management screen, with its icon, its level badge,
 * its worker assignment widget, a production recipe dropdown and a toggle that switches the
 * building on or off. Initialize reads the production and upkeep components out of the
 * ProdAndUpkeep pair, and Refresh simply runs Initialize again with the stored object and pair.
 * Widgets that have no matching component are made invisible and non-interactive. Choosing a
 * recipe goes through the production selection window, and the chosen recipe reaches the map's
 * ProductionSystem through SetProduction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Infrastructure;
using System.Linq;

namespace RalsaNo
{

	/// <summary>
	/// Slab script used for buildings screen, with management of production of workers.
	/// </summary>
	public class BuildingManagementSlabScript : MonoBehaviour
	{

		[SerializeField]
		private Image buildingImage;
		[SerializeField]
		private BuildingWorkerAssignWidgetScript assignedWidget;
		[SerializeField]
		protected WidgetDropdown productionDropdown;
		[SerializeField]
		protected WidgetIconToggleScript disableWidget;


		private MapObject obj;
		private MapObjectComponentProduction prod;
		private MapObjectComponentUpkeep upkeep;
		private BuildingManagementWindowScript.ProdAndUpkeep prodAndUpkeep;

		private WidgetClickHandler clickHandler;
		private Image levelImage;
		private int displayedLevel = -1;

		public void Initialize(MapObject obj, BuildingManagementWindowScript.ProdAndUpkeep prodAndUpkeep)
		{
			this.obj = obj;
			this.prodAndUpkeep = prodAndUpkeep;
			this.prod = prodAndUpkeep.prod;
			this.upkeep = prodAndUpkeep.upkeep;

			// The handler is built only on the first Initialize, so calls from Refresh do not
			// stack further click listeners on the image.
			if (clickHandler == null)
			{
				clickHandler = WidgetClickHandler.CreateHandler(buildingImage.gameObject, UnityActions.CreateLeftClick(() =>
				{
					// The panel is captured before HidePanel so it can be reopened if the building
					// click does not lead to a two-window container.
					PanelBaseScript parentPanel = SystemsManager.Instance.PanelManager.CurrentOpenPanel;
					SystemsManager.Instance.PanelManager.HidePanel();
					ManagementModeSystem.Instance.BuildingClicked(obj);
					if (SystemsManager.Instance.PanelManager.CurrentOpenPanel is TwoWindowsContainerScript twoPanel)
					{
						if (twoPanel.OpenChildren.Length > 1 && twoPanel.OpenChildren[1] is SelectedObjectPanelScript objPanel)
						{
							// The handler removes itself on its first run, so the management
							// window is reopened only once for each building click.
							Action closedObjPanel = null;
							closedObjPanel = () =>
							  {
								  objPanel.onClose -= closedObjPanel;
								  Utils.RunNextFrame(() =>
								  {
									//Needs to run next frame so that upgrade screen is closed before being opened
									SystemsManager.Instance.PanelManager.OpenBuildingManagementWindow(false);
								  });
							  };
							objPanel.onClose += closedObjPanel;
						}
					}
					else
					{
						// The panel is reopened without its open animation, and the flag is then
						// restored so later opens still animate.
						parentPanel.showOpenAnimation = false;
						parentPanel.Open();
						parentPanel.showOpenAnimation = true;
					}
				}), false);
			}


			Sprite icon = obj.Type.GetConstruction()?.Icon;
			buildingImage.sprite = icon;
			// displayedLevel starts at -1, so the first call always builds the badge; once it is
			// 0, this block is skipped on every later refresh.
			if (displayedLevel != 0)
			{
				obj.GetBuildingLevel(out int buildingLevel, out var buildingUpgType);
				// For example, a badge shown for level 2 stays untouched while the level is 2; at
				// level 3 it is destroyed and a new one is created.
				if (displayedLevel != buildingLevel)
				{
					displayedLevel = buildingLevel;
					Sprite levelSprite = GameUtils.GetLevelSprite(displayedLevel, 2);
					if (levelImage != null)
					{
						Destroy(levelImage.gameObject);
						levelImage = null;
					}
					if (levelSprite != null)
					{
						levelImage = Utils.CreateOntopImage(buildingImage.transform, levelSprite, "OnTopImage");
					}
				}
			}

			// The worker widget reads the first assigned cost, so it is set up only when there is
			// at least one.
			if (prod != null && !prod.AssignedCosts.IsEmpty)
			{
				assignedWidget.Initialize(prod);
			}
			else
			{
				assignedWidget.gameObject.SetAlpha(0);
				assignedWidget.gameObject.SetCanvasInteractive(false);
			}

			if (prod != null)
			{
				//Dropdown setup
				int unlockedProductionCount = prod.ProductionTypes.Where(x => x.IsUnlocked).Count();
				// For example, with three production types of which one is unlocked, the dropdown
				// cannot be used to choose and shows the change-hover header.
				bool canChooseMoreThanOne = unlockedProductionCount > 1;
				bool hasMoreThanOneProduction = prod.ProductionTypes.Count > 1;
				string header = null;
				if (!canChooseMoreThanOne && hasMoreThanOneProduction)
				{
					header = TextUtils.GetText("widgets.production.change-hover");
				}
				productionDropdown.Initialize(
					prod.CurrentProduction.Name,
					header,
					OpenProductionSelectionWindow);
				productionDropdown.SetDropdownActive(canChooseMoreThanOne, !hasMoreThanOneProduction);
			}
			else
			{
				productionDropdown.gameObject.SetAlpha(0);
				productionDropdown.gameObject.SetCanvasInteractive(false);
			}

			// The toggle is shown only when the player may deactivate the building, and its on
			// state means the building is not deactivated.
			disableWidget.gameObject.SetActive(upkeep != null && upkeep.CanPlayerDeactivate);
			if (upkeep != null)
			{
				disableWidget.Initialize(null, null, !upkeep.IsPlayerDeactivated, ToggleEnabled);
			}
		}
		public void Refresh()
		{
			this.Initialize(obj, prodAndUpkeep);
		}

		protected void OpenProductionSelectionWindow()
		{
			SystemsManager.Instance.PanelManager.OpenProductionSelect(prod, (ProductionType selectedRecipe) => SetProduction(selectedRecipe));
		}

		protected void SetProduction(ITextSlabContent recipe)
		{
			Debug.Log("Setting new recipe: " + recipe.Key);
			// The recipe is cast to ProductionType, which matches the type the selection window
			// passes in its callback.
			prod.MapObject.MapInstance.ProductionSystem.SetNewProduction(prod, (ProductionType)recipe);
		}
		protected void ToggleEnabled(bool val)
		{
			// The toggle reports on as true, so it is inverted to give the disabled flag; the
			// balance-dirty event is dispatched even when there is no upkeep.
			upkeep?.SetPlayerDisabled(!val);
			PubsubManager.Instance.DispatchBalanceDirty();
		}
	}
}
