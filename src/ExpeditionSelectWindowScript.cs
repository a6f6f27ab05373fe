/*
 * Lists expedition options and shows details for the selected one: workers, preparation and
 * expedition time, upfront costs, preparation upkeep and rewards. Its start button pays the costs
 * from the shared inventory and hands the option to a callback. Passing showOnly shows just that
 * one option, preselected, with no start button and no click actions. Otherwise every option from
 * ExpeditionManager is listed and greyed out when its upfront costs cannot be paid. A
 * CostsContainer component is created for each shown selection and destroyed when replaced or on
 * Close.
 */
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	public class ExpeditionSelectWindowScript : WindowPanelBaseScript
	{
		[SerializeField] protected IconTextAutoListScript optionsList;

		[SerializeField] protected GameObject infoObj;
		[SerializeField] protected TextMeshProUGUI infoTitle;
		[SerializeField] protected TextButtonSlabScript selectButton;
		[SerializeField] protected TextMeshProUGUI workersText;
		[SerializeField] protected TextMeshProUGUI ongoingText;
		[SerializeField] protected TextMeshProUGUI expeditionText;
		[SerializeField] protected IconTextAutoListScript upfrontCostsList;
		[SerializeField] protected DisplayBuilderWidgetProductionArea prepUpkeep;
		[SerializeField] protected IconTextAutoListScript rewardsList;

		private ExpeditionOption selected;
		private Inventory selectedCosts;
		private System.Action<ExpeditionOption> onSelected;
		private CostsContainer costsAdapter;

		private bool isShowOnly = false;

		public void Initialize(System.Action<ExpeditionOption> onSelected, ExpeditionOption showOnly)
		{
			Initialize(TextUtils.GetText("windows.productionselect.title"));
			

			this.onSelected = onSelected;
			selected = null;
			selectedCosts = null;
			// Any non-null showOnly switches the window to view-only mode.
			isShowOnly = showOnly != null;

			selectButton.gameObject.SetActive(!isShowOnly);

			MyContainer<ExpeditionOption> list;
			if(isShowOnly)
            {
				list = new MyContainer<ExpeditionOption>(Utils.MakeArray(showOnly));

				optionsList.getActions = null;
				// Both modes disable hovers on every slab.
				optionsList.getDisableAllHovers = x => true;
				optionsList.slabInitialized = null;

				optionsList.Initialize(list);
				optionsList.ResetDisplay();

				SetSelectedExpedition(showOnly);
			}
			else
            {
				list = new MyContainer<ExpeditionOption>(ExpeditionManager.Instance.Options);

				optionsList.getActions = GetListActions;
				optionsList.getDisableAllHovers = _ => true;
				optionsList.slabInitialized = SlabInitialized;

				// Normal mode does not preselect an option, so the info panel stays hidden until
				// one is clicked.
				optionsList.Initialize(list);
			}
		}

		public override void Open()
        {
			base.Open();
			
			GameUtils.ActivateTutorial("expeditions");
		}

		public override void Close()
        {
			// The adapter is a component on this window's object, so it is removed explicitly.
			if (costsAdapter != null)
				Destroy(costsAdapter);

			base.Close();
		}

		private void SlabInitialized(IconTextSlabBase slab, IIconTextSlabData data, int index)
        {
			if (!(data is ExpeditionOption option))
				return;

			bool canActivate = CanActivate(option);
			slab.SetAvailable(canActivate);
		}

		private UnityActions GetListActions(IIconTextSlabData textSlabData)
		{
			if (!(textSlabData is ExpeditionOption option))
				return null;

			return new UnityActions
			{
				onClick = () =>
				{
					SetSelectedExpedition(option);
				}
			};
		}
		private void SetSelectedExpedition(ExpeditionOption option)
		{
			// Slabs are looked up by Key so the previous choice can be unmarked and the new one
			// marked.
			IconTextSlabBase oldSlab = null, newSlab = null;
			foreach (IIconTextSlabData item in optionsList.AllItems)
			{
				if (item.Key == option.Key)
				{
					newSlab = optionsList.GetSlab(item);
				}
				else if (selected != null && item.Key == selected.Key)
				{
					oldSlab = optionsList.GetSlab(item);
				}
			}

			selected = option;
			// The costs are captured at selection time and reused for the button state and the
			// payment.
			selectedCosts = option.GetUpfrontCosts();

			(oldSlab as SelectableIconTextSlabScript)?.SetSelected(false);
			(newSlab as SelectableIconTextSlabScript)?.SetSelected(true);

			RefreshSelected();
		}

		protected override void RefreshDisplay()
		{
			base.RefreshDisplay();
			optionsList.ResetDisplay();

			RefreshSelected();
		}

		protected void RefreshSelected()
        {
			infoObj.SetActive(selected != null);
			if (selected != null)
			{
				infoTitle.text = selected.Name;

				// Each refresh replaces the adapter, so only one is attached at a time.
				if (costsAdapter != null)
					Destroy(costsAdapter);
				workersText.text = TextUtils.GetText("windows.expedition-select.workers-desc", selected.Workers);
				// Times are shown in cycles with at most one decimal. For example, 150 s with a 60
				// s cycle shows "2.5".
				ongoingText.text = TextUtils.GetText("windows.expedition-select.prep-desc", (selected.ModifiedPreparationTime / GameConfig.CycleTimeInSeconds).ToString("0.#"));
				expeditionText.text = TextUtils.GetText("windows.expedition-select.expedition-desc", (selected.ModifiedExpeditionTime / GameConfig.CycleTimeInSeconds).ToString("0.#"));

				costsAdapter = gameObject.AddComponent<CostsContainer>();
				costsAdapter.Initialize(selectedCosts, GameUtils.SharedInventory);

				upfrontCostsList.Initialize(costsAdapter);
				upfrontCostsList.ResetDisplay();

				var initData = new DisplayBuilderWidgetProductionArea.InitData { productionValues = null, costValues = selected.PreparationOngoingCosts };
				prepUpkeep.InitializeDirect(initData);

				rewardsList.Initialize(selected.Rewards);
				rewardsList.ResetDisplay();

				selectButton.Initialize(null, UnityActions.CreateLeftClick(ActivateButtonClicked));
				selectButton.Enabled = true;

				// The button is enabled and then turned off again when the shared inventory cannot
				// cover the costs.
				if (!CanActivateCurrent())
				{
					selectButton.Enabled = false;
				}
			}
		}

		private void ActivateButtonClicked()
        {
			// Checked again on click because the shared inventory may have changed since the last
			// refresh.
			if(CanActivateCurrent())
            {
				// If removing the costs fails, nothing is started and the window stays open.
				if (!GameUtils.RemoveSharedCosts(selectedCosts))
					return;
				
				onSelected(selected);
				Close();
			}
		}

		private bool CanActivateCurrent()
        {
			return GameUtils.HasSharedCosts(selectedCosts);
		}

		private bool CanActivate(ExpeditionOption option)
        {
			return GameUtils.HasSharedCosts(option.GetUpfrontCosts());
		}
	}
}
