/*
 * Shows minimap warnings for attacked buildings. A building hit near an active warning joins that
 * warning's group instead of getting its own icon. objToWarning maps each building to its group,
 * and activeWarnings maps each group to its buildings; the two are updated together. Simulate
 * counts down each group's timer and, at zero, removes the group, all its building mappings and
 * its icon. A separate tiny warning icon is placed at the player's position, and at most one
 * exists.
 */
using UnityEngine;
using Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
    public class BuildingAttackedWarningManager
    {
        public class AttackWarningData
        {
			/// <summary>
			/// Fixed at the first building's position; later group members do not move it.
			/// </summary>
			public WorldPosition centerPosition;
            public float timeRemaining;
            public RectTransform minimapIcon;

            public AttackWarningData(WorldPosition warningCenter, float timeRemaining, RectTransform minimapIcon)
            {
                this.centerPosition = warningCenter;
                this.timeRemaining = timeRemaining;
                this.minimapIcon = minimapIcon;
            }
        }

        public RectTransform tinyWarningIcon;

        private float groupDistance;
        private Sprite attackWarningSprite;

        public Dictionary<MapObject, AttackWarningData> objToWarning = new Dictionary<MapObject, AttackWarningData>();
        public Dictionary<AttackWarningData, HashSet<MapObject>> activeWarnings = new Dictionary<AttackWarningData, HashSet<MapObject>>();

        public BuildingAttackedWarningManager()
        {
            groupDistance = GameConfig.Config.GetValue<float>("display.warnings.bld-attack-warn-group-dist");
            attackWarningSprite = Utils.GetSprite(GameConfig.Config.GetValue<string>("display.warnings.bld-attack-warn-sprite"), false);
		}

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Keys are copied because RemoveWarning removes entries while the loop runs.
            foreach (AttackWarningData warningData in activeWarnings.Keys.ToArray())
            {
                warningData.timeRemaining -= deltaTime;
                if (warningData.timeRemaining <= 0)
                {
                    RemoveWarning(warningData);
                }
            }
        }

        /// <summary>
        /// A building already in a group only refreshes that group's timer. Otherwise it joins the
        /// first group whose center is within the grouping distance, or starts a new one.
        /// </summary>
        public void StartAttackWarning(MapObject target, float cooldown)
        {
            if (objToWarning.ContainsKey(target))
            {
                ResetCooldown(objToWarning[target], cooldown);
            }
            else
            {
                AttackWarningData nearby = GetNearbyWarningIfExists(target);
                if (nearby != null)
                {
                    objToWarning[target] = nearby;
                    activeWarnings[nearby].Add(target);
                    ResetCooldown(nearby, cooldown);
                }
                else
                {
                    CreateWarningMarker(target, cooldown);
                }
            }
        }

        public void StartTinyAttackWarning()
        {
            // Does nothing while an icon exists or when there is no player unit; the icon is not
            // moved afterwards.
            if (tinyWarningIcon == null)
            {
                Unit player = PlayerCharacter.Instance.PlayerUnit;
                if (player != null)
                {
                    WorldPosition pos = player.CenterPosition;
                    tinyWarningIcon = CreateWarningRectTransform(pos);
                }
            }
        }

        public void StopTinyAttackWarning()
        {
            if (tinyWarningIcon != null)
            {
                RemoveWarningRectTransform(tinyWarningIcon);
                tinyWarningIcon = null;
            }
        }

        public bool IsAttackWarningForBuilding(MapObject building)
        {
            return objToWarning.ContainsKey(building);
        }

        private void CreateWarningMarker(MapObject target, float cooldown)
        {
			WorldPosition pos = target.CenterPosition;
			RectTransform warningRect = CreateWarningRectTransform(pos);

            AttackWarningData data = new AttackWarningData(pos, cooldown, warningRect);
            objToWarning[target] = data;
            activeWarnings[data] = Utils.MakeHashset(new MapObject[] { target });
        }

        private AttackWarningData GetNearbyWarningIfExists(MapObject target)
        {
			WorldPosition pos = target.CenterPosition;
			float groupDistanceSqr = groupDistance * groupDistance;

            // Returns the first match in dictionary order, not the closest group.
            foreach (AttackWarningData warning in activeWarnings.Keys)
            {
                if (MapUtils.GetDistanceSquared(warning.centerPosition, pos) <= groupDistanceSqr)
                {
                    return warning;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the longer time: 3 seconds left with a cooldown of 5 becomes 5, while 8 seconds
        /// left stays 8.
        /// </summary>
        private void ResetCooldown(AttackWarningData warning, float cooldown)
        {
			warning.timeRemaining = Mathf.Max(warning.timeRemaining, cooldown);
		}

        private void RemoveWarning(AttackWarningData warning)
        {
            foreach (MapObject obj in activeWarnings[warning])
            {
                objToWarning.Remove(obj);
            }
            activeWarnings.Remove(warning);
            RemoveWarningRectTransform(warning.minimapIcon);
        }

        private RectTransform CreateWarningRectTransform(WorldPosition pos)
        {
            return MinimapPanelScript.Instance.IconManager.AddIconToMinimap(attackWarningSprite, pos, 0.05f);
        }

        private void RemoveWarningRectTransform(RectTransform icon)
        {
            UnityEngine.Object.Destroy(icon.gameObject);
        }
    }
}
