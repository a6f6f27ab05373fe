/*
 * Shows minimap markers for units handed in through AddUnit, thinning them so that no two markers
 * start within a configured distance of each other. Each frame Simulate first drops markers for
 * units the map reported as removed, then creates markers while timeToNextCalc is at or below
 * zero, then moves every marker to its unit's current position. Removal events are only queued in
 * removedUnits by the map callback and applied at the start of the next Simulate.
 */
using UnityEngine;
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using System;

namespace RalsaNo
{
    public class ActiveRaidIndicatorManager
    {
        public class IndicatorData
        {
            public Unit unit;
            public RectTransform minimapIcon;

            public IndicatorData(Unit unit, RectTransform minimapIcon)
            {
                this.unit = unit;
                this.minimapIcon = minimapIcon;
            }
        }

        /// <summary>
        /// Stored squared so it can be compared directly with squared distances without a square
        /// root.
        /// </summary>
        private float minDistanceSqr;
        private Sprite indicatorSprite;

        /// <summary>
        /// AddUnit sets this to 0, so the next Simulate runs the nearby check over all known units.
        /// </summary>
        private float timeToNextCalc;

        private Dictionary<Unit, IndicatorData> unitToIndicator = new Dictionary<Unit, IndicatorData>();
        /// <summary>
        /// Filled by the map's removal event and emptied at the start of Simulate.
        /// </summary>
        private HashSet<Unit> removedUnits = new HashSet<Unit>();
        /// <summary>
        /// Every unit that may carry a marker; only some of them have an entry in unitToIndicator.
        /// </summary>
        private HashSet<Unit> allUnits = new HashSet<Unit>();

        public ActiveRaidIndicatorManager(MapInstance map)
        {
            float minDist = GameConfig.Config.GetValue<float>("display.warnings.active-raid-indicator-min-dist");
            minDistanceSqr = minDist * minDist;
            indicatorSprite = Utils.GetSprite(GameConfig.Config.GetValue<string>("display.warnings.active-raid-sprite"), false);

            // The handler only queues the unit; the marker is destroyed later, during Simulate.
            map.UnitsManager.onObjectRemoved += UnitRemoved;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            RemoveUnecessaryIndicators();

            timeToNextCalc -= deltaTime;
            if (timeToNextCalc <= 0)
            {
                CheckForNewIndicators();
            }

            UpdateMarkerPositions();
        }

        public void AddUnit(Unit unit)
        {
            allUnits.Add(unit);
            timeToNextCalc = 0;
        }

        /// <summary>
        /// Keys are copied to an array first because RemoveIndicator removes entries from the
        /// dictionary being enumerated.
        /// </summary>
        public void Clear()
        {
            foreach (Unit u in unitToIndicator.Keys.ToArray())
            {
                RemoveIndicator(u);
            }

            allUnits.Clear();
            removedUnits.Clear();
        }

        private void UnitRemoved(Unit unit)
        {
            removedUnits.Add(unit);
        }

        private void RemoveUnecessaryIndicators()
        {
            foreach(Unit unit in removedUnits)
            {
                allUnits.Remove(unit);
                if (unitToIndicator.ContainsKey(unit))
                {
                    RemoveIndicator(unit);
                }
            }
            removedUnits.Clear();
        }

        private void CheckForNewIndicators()
        {
            // Markers created earlier in this loop count in the nearby check. A unit within range
            // of one just created gets no marker of its own, and a unit that already has a marker
            // matches itself at distance 0.
            foreach(Unit unit in allUnits)
            {
                if(!IsNearbyIndicatorExists(unit))
                {
                    CreateNewIndicator(unit);
                }
            }
        }

        private void CreateNewIndicator(Unit unit)
        {
			WorldPosition pos = unit.CenterPosition;
            RectTransform rect = CreateIndicatorRectTransform(pos);

            var indicatorData = new IndicatorData(unit, rect);
            unitToIndicator[unit] = indicatorData;
        }

        private bool IsNearbyIndicatorExists(Unit unit)
        {
            foreach (var kv in unitToIndicator)
            {
				// Distance is measured from the marked unit's current position, so a marker's
				// coverage moves with its unit.
				WorldPosition iconPosition = kv.Key.CenterPosition;
				if (MapUtils.GetDistanceSquared(iconPosition, unit.CenterPosition) <= minDistanceSqr)
                {
                    return true;
                }
            }
            return false;
        }

        private void RemoveIndicator(Unit unit)
        {
            RemoveIndicatorRectTransform(unitToIndicator[unit].minimapIcon);
            unitToIndicator.Remove(unit);
        }

		private RectTransform CreateIndicatorRectTransform(WorldPosition pos)
		{
            return MinimapPanelScript.Instance.IconManager.AddIconToMinimap(indicatorSprite, pos, 0.05f);
        }

        private void UpdateMarkerPositions()
        {
            foreach(var indicatorData in unitToIndicator.Values)
            {
                MinimapPanelScript.Instance.IconManager.AddOrUpdateObjectToMinimap(indicatorData.minimapIcon, indicatorData.unit.CenterPosition, 0.05f);
            }
        }

        private void RemoveIndicatorRectTransform(RectTransform icon)
        {
            UnityEngine.Object.Destroy(icon.gameObject);
        }
    }
}
