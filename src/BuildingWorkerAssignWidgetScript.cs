using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{

	/// <summary>
	/// Widget script used for displaying the worker progress for a progressComponent on a specific building.
	/// </summary>
	public class BuildingWorkerAssignWidgetScript : MonoBehaviour
	{
		//Assigned
		[SerializeField] protected WidgetProgressBar assignedCurrentBar; //The number of workers that is currently working this resource
		[SerializeField] protected WidgetProgressBar assignedSettingBar; //The progress bar that controls at what level this resource is assigning people to work
		[SerializeField] protected TextMeshProUGUI assignedText; //The text that describes this resource
		[SerializeField] protected IconTextSlabScript assignedItemIcon; //The icon for this resource
		[SerializeField] protected Button assignPlusButton; //Button to add more priority to this resource
		[SerializeField] protected Button assignMinusButton;//Button to subtract more priority to this resource


		private MapObjectComponentProduction prod;

		public void Initialize(MapObjectComponentProduction prod)
		{
			this.prod = prod;
			UpdateAssignedBarDisplay();
			assignPlusButton.SetOnClick(AssignedPlusClicked);
			assignMinusButton.SetOnClick(AssignedMinusClicked);
			// Only the first assigned cost's item is shown; Initialize is called only when
			// AssignedCosts is non-empty.
			assignedItemIcon.Initialize(GameUtils.CreateIconTextSlabDataFromItem(prod.AssignedCosts.First().ItemType));
		}
		protected void AssignedPlusClicked()
		{
			// Both buttons step by the same transfer amount; minus passes it negated, and the
			// upkeep system applies the change.
			int amount = GameUtils.GetTransferAmount(100);
			MapInstance.CurrentMap.UpkeepSystem.ChangeAssignedAmount(prod, amount);
			// The change is dispatched so listeners refresh; this widget does not redraw its bars
			// here.
			PubsubManager.Instance.DispatchAssignedChanged(prod.MapObject, prod);
		}
		protected void AssignedMinusClicked()
		{
			int amount = GameUtils.GetTransferAmount(100);
			MapInstance.CurrentMap.UpkeepSystem.ChangeAssignedAmount(prod, -amount);
			PubsubManager.Instance.DispatchAssignedChanged(prod.MapObject, prod);
		}

		protected void UpdateAssignedBarDisplay()
		{
			int wantedCount = MapInstance.CurrentMap.UpkeepSystem.GetWantedAssignedForProd(prod);
			int actualCount = MapInstance.CurrentMap.UpkeepSystem.GetActualAssignedMetForProd(prod);
			int maxCount = MapInstance.CurrentMap.UpkeepSystem.GetMaxAssignedForProd(prod);
			// Both bars are fractions of the maximum, e.g. 3 wanted of 6 max gives 0.5. A max of 0
			// gives NaN or infinity with float division.
			float wantedProg = (float)wantedCount / maxCount;
			float actualProg = (float)actualCount / maxCount;

			assignedCurrentBar.SetValueWithoutNotify(actualProg);
			assignedSettingBar.SetValueWithoutNotify(wantedProg);
			assignedText.text = TextUtils.GetText("widgets.production.assigned-count", actualCount, wantedCount, maxCount);
		}
	}
}
