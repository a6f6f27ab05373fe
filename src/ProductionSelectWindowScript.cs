/*
 * Lets the player pick one of a production component's unlocked recipes from an icon list, and
 * shows its outputs, costs and upkeep, and any missing building upgrade. Initialize wires the list
 * callbacks and fills the list. A click marks a row as selected and redraws the detail area, while
 * a double-click or the select button passes the choice to the caller's callback and closes the
 * window. The selected field is shared by RefreshSelected and the select button handler, and
 * RefreshDisplay preselects the component's current production when nothing has been chosen yet.
 */
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Panel that lets the user select production type from a list
	/// </summary>
	public class ProductionSelectWindowScript : WindowPanelBaseScript
	{
		[SerializeField] protected IconTextAutoListScript productionsList;
		[SerializeField] protected GameObject infoObj;
		[SerializeField] protected TextMeshProUGUI infoTitle;
		[SerializeField] protected DisplayBuilderWidgetProductionArea productionArea;
		[SerializeField] protected TextButtonSlabScript selectButton;
		[SerializeField] protected TextMeshProUGUI missingUpgradeText;
		[SerializeField] protected GameObject missingUpgradeObj;

		[SerializeField] protected IconTextAutoListScript upkeepList;
		[SerializeField] protected GameObject upkeepArea;

		private MapObjectComponentProduction prodComp;
		private ProductionType selected;
		private System.Action<ProductionType> onSelected;

		public void Initialize(MapObjectComponentProduction prodComp, System.Action<ProductionType> onSelected)
		{
			Initialize(TextUtils.GetText("windows.productionselect.title"));
			this.prodComp = prodComp;
			this.onSelected = onSelected;
			// Cleared so a reused window does not keep an earlier pick; RefreshDisplay then falls
			// back to the component's current production.
			selected = null;
			
			productionsList.getActions = GetListActions;
			// The lambda returns true for every row, whatever its data.
			productionsList.getDisableAllHovers = x => true;
			productionsList.slabInitialized = SlabInitialized;
			// Locked production types are left out entirely; unlocked ones that cannot run yet are
			// still listed and are greyed out by SlabInitialized.
			MyContainer<ProductionType> container = new MyContainer<ProductionType>(prodComp.ProductionTypes.Where(x => x.IsUnlocked));
			productionsList.Initialize(container);
		}

		private void SlabInitialized(IconTextSlabBase slab, IIconTextSlabData data, int index)
		{
			ProductionType prod = data as ProductionType;
			// Rows whose data is not a ProductionType keep their default availability.
			if (prod == null)
			{
				return;
			}

			bool available = ProductionSystem.IsRecipeAvailable(prodComp, prod, out var bdType);
			slab.SetAvailable(available);
		}

		private UnityActions GetListActions(IIconTextSlabData textSlabData)
		{
			ProductionType prod = TypesManager.GetByKeyWithNull<ProductionType>(textSlabData.Key);

			return new UnityActions()
			{
				onClick = () =>
				{
					SetSelectedProduction(prod);
				},
				onDoubleClick = () =>
				{
					// A double-click commits at once, but only when the recipe is available;
					// otherwise the double-click itself does nothing.
					bool available = ProductionSystem.IsRecipeAvailable(prodComp, prod, out var bdType);
					if (available)
					{
						SelectButtonClicked(prod);
					}
				}
			};
		}

		private void SetSelectedProduction(ProductionType prod)
		{
			// Unselect the old one, select the new one
			IconTextSlabBase oldSlab = null;
			IconTextSlabBase newSlab = null;
			// One pass over all rows finds both slabs by key; if prod is already selected, the
			// first branch matches, so oldSlab stays null and the row remains selected.
			foreach (IIconTextSlabData data in productionsList.AllItems)
			{
				if (data.Key == prod.Key)
				{
					newSlab = productionsList.GetSlab(data);
				}
				else if (selected != null && data.Key == selected.Key)
				{
					oldSlab = productionsList.GetSlab(data);
				}
			}

			// Assigned before the slabs are toggled and before RefreshSelected, which reads it to
			// fill the detail area.
			selected = prod;
			(oldSlab as SelectableIconTextSlabScript)?.SetSelected(false);
			(newSlab as SelectableIconTextSlabScript)?.SetSelected(true);
			
			RefreshSelected();
		}

		protected override void RefreshDisplay()
		{
			base.RefreshDisplay();
			productionsList.ResetDisplay();
			// Only preselects when nothing is chosen, so a pick the user has made survives later
			// refreshes.
			if (selected == null && prodComp.CurrentProduction != null)
			{
				SetSelectedProduction(prodComp.CurrentProduction);
			}
			RefreshSelected();
		}

		protected void RefreshSelected()
		{
			infoObj.SetActive(selected != null);
			if (selected != null)
			{
				infoTitle.text = selected.Name;
				DisplayBuilderWidgetProductionArea.InitData initData = new DisplayBuilderWidgetProductionArea.InitData()
				{
					productionValues = selected.ProducedItems,
					costValues = selected.Costs
				};
				productionArea.InitializeDirect(initData);
				// The lambda reads the field when the button is clicked, not when it is set up, so
				// it always commits the current selection.
				selectButton.Initialize(null, new UnityActions()
				{
					onClick = () => { SelectButtonClicked(selected); }
				});
				selectButton.Enabled = true;
				missingUpgradeObj.SetActive(false);
				// bdType is used only when the recipe is unavailable, to name the missing upgrade
				// in the message.
				bool available = ProductionSystem.IsRecipeAvailable(prodComp, selected, out var bdType);
				if (!available)
				{
					missingUpgradeText.text = TextUtils.GetText("windows.productionselect.missing-upgrade", bdType.Name);
					missingUpgradeObj.SetActive(true);
					selectButton.Enabled = false;
				}

				// Shown when there is any upkeep value or any assigned cost; the list below holds
				// upkeep entries first, then each assigned item with its amount as text.
				upkeepArea.SetActive(selected.UpkeepCosts.values.Count > 0 || !selected.AssignedCosts.IsEmpty);
				if (upkeepArea.activeSelf)
				{
					MyContainer<IIconTextSlabData> list = selected.UpkeepCosts.CreateIconTextSlabContainer();
					foreach (IReadOnlyItemInstance instance in selected.AssignedCosts)
					{
						list.Add(GameUtils.CreateIconTextSlabDataFromItem(instance.ItemType, instance.Amount.ToString()));
					}
					upkeepList.Initialize(list);
                	upkeepList.ResetDisplay();
				}
			}
		}

		private void SelectButtonClicked(ProductionType prod)
		{
			// The callback runs before Close, while the window is still open.
			onSelected(prod);
			Close();
		}
	}
}
