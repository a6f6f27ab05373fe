/*
 * Counts buildings of a configured type that meet optional conditions, and completes when at least
 * the configured amount match. StepStarted snapshots the existing buildings of that type and
 * subscribes to additions, StepEnded unsubscribes, and each completion check recounts the tracked
 * set.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class MissionObjectiveActiveBuilding : MissionObjectiveBase {
		protected MapObjectType buildingType;
		protected int amount;
		protected ProductionType neededActiveProduction;
		protected bool requiresActive;
		protected BuildingUpgradeType upgrade;

		protected int available;
		protected HashSet<MapObject> objects = new HashSet<MapObject>();
		protected bool calcOnce;

		public MissionObjectiveActiveBuilding(ConfigEntity objectiveConfig) : base(objectiveConfig) {
			buildingType = objectiveConfig.GetValue<MapObjectType>(ConfigConstants.PropertyMapObject);
			amount = objectiveConfig.GetValueOrDefault<int>(ConfigConstants.PropertyAmount, 1);
			neededActiveProduction = objectiveConfig.GetValueOrDefault<ProductionType>(ConfigConstants.PropertyProductionReference, null);
			// Unless needs-active is false, buildings must be enabled to count.
			requiresActive = objectiveConfig.GetValueOrDefault<bool>("needs-active", true);
			upgrade = objectiveConfig.GetValueOrDefault<BuildingUpgradeType>("upgrade", null);
			SetTexts(buildingType.Name, amount, neededActiveProduction?.Name);
		}

		public override void StepStarted() {
			base.StepStarted();

			var map = SystemsManager.Instance?.MapManager?.CityMap;
			objects = new HashSet<MapObject>(map.ObjectsManager.GetObjectsOfType(buildingType));
			map.ObjectsManager.onObjectAdded += ObjectAdded;
		}

		public override void StepEnded() {
			(SystemsManager.Instance?.MapManager?.CityMap).ObjectsManager.onObjectAdded -= ObjectAdded;
			base.StepEnded();
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime) {
			CalcAvailable();

			return available >= amount;
		}

		public override string GetStatusText() {
			// Counts once if status is asked for before any completion check; after that it shows
			// the count left by IsObjectiveComplete.
			if (!calcOnce) {
				CalcAvailable();
				calcOnce = true;
			}
			return available + " / " + amount;
		}

		private void CalcAvailable() {
			available = objects.Where(x => IsMatchingObj(x)).Count();
		}

		/// <summary>
		/// Each condition passes when its requirement is not configured. A building counts if one
		/// of its production components is producing the required production, it is enabled when
		/// required, and it owns the required upgrade; e.g. with amount 2, one enabled producing
		/// building and one disabled building give 1 / 2.
		/// </summary>
		protected bool IsMatchingObj(MapObject obj) {
			var hasActiveProduction = neededActiveProduction == null || !obj.GetComponentsOfType<MapObjectComponentProduction>().Where(x => x.CurrentProduction == neededActiveProduction && x.IsProducing).IsEmpty();
			var isEnabledAsRequired = !requiresActive || obj.MapInstance.DisableSystem.IsObjectEnabled(obj);
			var hasUpgrade = upgrade == null || obj.MapInstance.UpgradesManager.IsUpgradeOwned(upgrade, obj);
			return hasActiveProduction && isEnabledAsRequired && hasUpgrade;
		}

		/// <summary>
		/// Only additions of the tracked type enter the set, and nothing is removed from it.
		/// </summary>
		protected void ObjectAdded(MapObject obj) {
			if (obj.Type == buildingType) {
				objects.Add(obj);
			}
		}
	}
}
