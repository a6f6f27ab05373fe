/*
 * Completes a mission step once enough buildings match a configured type or tag, optionally only
 * those that own a given upgrade. At step start it counts the matching buildings already on the
 * city map, then keeps that count current from object-added events and, when an upgrade is
 * configured, from upgrade-change events. In gain mode only the change since step start counts
 * toward the target; otherwise the full count does. StepEnded unsubscribes the events.
 */
using System;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
	public class MissionObjectiveHaveBuilding : MissionObjectiveBase
	{
		public MissionObjectiveHaveBuilding(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			this.buildingType = objectiveConfig.GetValueOrDefault<MapObjectType>(ConfigConstants.PropertyMapObject, null);
			this.upgradeType = objectiveConfig.GetValueOrDefault<BuildingUpgradeType>("upgrade", null);
			this.tag = objectiveConfig.GetValueOrDefault<string>("tag", null);
			// The target amount defaults to 1.
			this.amount = objectiveConfig.GetValueOrDefault<int>(ConfigConstants.PropertyAmount, 1);
			this.gain = objectiveConfig.GetValueOrDefault<bool>("gain", false);
			// Type, amount, category and upgrade names fill the objective text; any of them may be
			// null when not configured.
			ConstructionType constructionType = this.buildingType?.GetConstruction();
			object[] array = new object[4];
			array[0] = this.buildingType?.Name;
			array[1] = this.amount;
			array[2] = constructionType?.Category?.Name;
			array[3] = this.upgradeType?.Name;
			base.SetTexts(array);
		}

		public override void StepStarted()
		{
			base.StepStarted();
			MapInstance cityMap = SystemsManager.Instance?.MapManager?.CityMap;
			this.currentAmount = 0;
			// When a tag is set, the tag pass counts every building matching the type or the tag,
			// so it replaces the type-only count in the starting total.
			if (this.buildingType != null)
			{
				this.currentAmount = cityMap.ObjectsManager.GetObjectsOfType(this.buildingType).Where(new Func<MapObject, bool>(this.IsBuildingAndUpgradeMatch)).Count<MapObject>();
			}
			if (!string.IsNullOrEmpty(this.tag))
			{
				this.currentAmount = cityMap.ObjectsManager.Objects.Where(new Func<MapObject, bool>(this.IsBuildingAndUpgradeMatch)).Count<MapObject>();
			}
			// startingAmount is the baseline that gain mode subtracts.
			this.startingAmount = this.currentAmount;
			cityMap.ObjectsManager.onObjectAdded += new Action<MapObject>(this.ObjectAdded);
			if (this.upgradeType != null)
			{
				PubsubManager.Instance.onBuildingUpgradeChanged += new Action<MapObject, BuildingUpgradeType, bool>(this.BuildingUpgradeChanged);
			}
		}

		public override void StepEnded()
		{
			MapInstance cityMap = SystemsManager.Instance?.MapManager?.CityMap;
			cityMap.ObjectsManager.onObjectAdded -= new Action<MapObject>(this.ObjectAdded);
			if (this.upgradeType != null && PubsubManager.InstanceWithoutCreate != null)
			{
				PubsubManager.Instance.onBuildingUpgradeChanged -= new Action<MapObject, BuildingUpgradeType, bool>(this.BuildingUpgradeChanged);
			}
			base.StepEnded();
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			this.CalcAvailable();
			return this.available >= this.amount;
		}

		public override string GetStatusText()
		{
			// The status text computes available only on its first call and then reuses it;
			// IsObjectiveComplete refreshes it on every check.
			if (!this.calcOnce)
			{
				this.CalcAvailable();
				this.calcOnce = true;
			}
			return this.available.ToString() + " / " + this.amount.ToString();
		}

		private bool IsBuildingMatch(MapObject obj)
		{
			// A building matches by type or by tag; when both are configured, either one is
			// enough.
			bool matchesType = this.buildingType != null && obj.Type == this.buildingType;
			bool matchesTag = !string.IsNullOrEmpty(this.tag) && obj.Type.HasTag(this.tag);
			return matchesType || matchesTag;
		}

		private bool IsBuildingAndUpgradeMatch(MapObject obj)
		{
			// Upgrade ownership is tested first; with no upgrade configured, every type or tag
			// match counts.
			return (this.upgradeType == null || obj.MapInstance.UpgradesManager.IsUpgradeOwned(this.upgradeType, obj)) && this.IsBuildingMatch(obj);
		}

		private void CalcAvailable()
		{
			// Example in gain mode: 2 matching buildings at start and 5 now give available 3, so
			// an amount of 3 completes the step.
			this.available = (this.gain ? (this.currentAmount - this.startingAmount) : this.currentAmount);
		}

		protected void ObjectAdded(MapObject obj)
		{
			ObjectsManager objectsManager = MapInstance.CurrentMap?.ObjectsManager;
			// Additions are ignored when the current map has no objects manager or that manager
			// reports IsMoving.
			if (objectsManager == null || objectsManager.IsMoving)
			{
				return;
			}
			if (this.IsBuildingAndUpgradeMatch(obj))
			{
				this.currentAmount++;
			}
		}

		private void BuildingUpgradeChanged(MapObject obj, BuildingUpgradeType upgrade, bool added)
		{
			// When a matching building gains or loses the configured upgrade, the count moves up
			// or down by one.
			if (upgrade == this.upgradeType && this.IsBuildingMatch(obj))
			{
				this.currentAmount += (added ? 1 : -1);
			}
		}

		protected MapObjectType buildingType;

		protected BuildingUpgradeType upgradeType;

		protected string tag;

		protected int amount;

		protected int currentAmount;

		protected int startingAmount;

		protected bool gain;

		protected int available;

		protected bool calcOnce;
	}
}
