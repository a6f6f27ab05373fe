/*
 * Counts buildings of a configured type that have a suitable transport slot, and completes when
 * enough of them do. Buildings are tracked by a snapshot on start, additions arriving through an
 * event, and a recount on each completion check.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo {
	public class MissionObjectiveDesignateAccessPoint : MissionObjectiveBase {
		protected bool isExit;
		protected int amount;
		protected MapObjectType buildingType;
		protected ItemType item;

		protected int available;
		protected HashSet<MapObject> objects = new HashSet<MapObject>();
		protected bool calcOnce;

		public MissionObjectiveDesignateAccessPoint(ConfigEntity objectiveConfig) : base(objectiveConfig) {
			// type is required; any value other than exit selects entry slots.
			isExit = objectiveConfig.GetValue<string>("type") == "exit";
			amount = objectiveConfig.GetValueOrDefault<int>("amount", 1);
			buildingType = objectiveConfig.GetValueOrDefault<MapObjectType>("object");
			item = objectiveConfig.GetValueOrDefault<ItemType>("item");
			SetTexts();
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
			if (!calcOnce) {
				CalcAvailable();
				calcOnce = true;
			}
			return available + " / " + amount;
		}

		protected void CalcAvailable() {
			available = 0;
			foreach (var obj in objects) {
				// A building counts once if any of its slots matches, however many match.
				if (!obj.MapInstance.TransportSystem.InputOutputManager.GetObjSlots(obj).Where(x => IsMatchingSlot(x)).IsEmpty()) {
					available++;
				}
			}
		}

		protected void ObjectAdded(MapObject obj) {
			if (obj.Type == buildingType) {
				objects.Add(obj);
			}
		}

		protected bool IsMatchingSlot(InputOutputSlot slot) {
			// && binds before ||: exit mode needs an output slot carrying the configured item,
			// while entry mode accepts any input slot regardless of item; e.g. with type exit, an
			// input slot never matches.
			return slot.IsOutput && isExit && slot.ItemType == item || !slot.IsOutput && !isExit;
		}
	}
}
