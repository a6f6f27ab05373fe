/*
 * Matches defend-AI turrets with attackable targets tagged enemy, using a grid index instead of
 * scanning every pair. turretsPerGrid records which turrets cover each tile. turretsPerTarget and
 * targetsPerTurret are two mirrored views of the current turret–target links. Each target's
 * onGridChanged event updates those links, and removing a component removes its links. Turret adds
 * and removes are queued and applied at the start of Simulate, before each AI gives orders and
 * asks GetTargetInRange for a target. Hidden targets stay indexed but are left out of
 * activeTargetComps.
 */
using System;
using System.Linq;
using UnityEngine;
using Infrastructure;
using System.Collections.Generic;

namespace RalsaNo {
    public class TurretAiSystem {
        protected MapInstance map;
        public HashSet<MapEntityComponentDefendAi> ais = new HashSet<MapEntityComponentDefendAi>();
        /// <summary>
        /// Holds the visible subset of allTargetComps. Only targets in this dictionary are returned
        /// by GetTargetInRange.
        /// </summary>
        protected Dictionary<MapEntity, MapEntityComponentAttackable> activeTargetComps = new Dictionary<MapEntity, MapEntityComponentAttackable>();
        protected Dictionary<MapEntity, MapEntityComponentAttackable> allTargetComps = new Dictionary<MapEntity, MapEntityComponentAttackable>();
        /// <summary>
        /// Tile sets can become empty but are kept, so a lookup can return an empty set rather than
        /// null.
        /// </summary>
        private Dictionary<GridPosition, HashSet<MapEntityComponentDefendAi>> turretsPerGrid = new Dictionary<GridPosition, HashSet<MapEntityComponentDefendAi>>();
        private Dictionary<MapEntity, HashSet<MapEntityComponentDefendAi>> turretsPerTarget = new Dictionary<MapEntity, HashSet<MapEntityComponentDefendAi>>();
        private Dictionary<MapEntityComponentDefendAi, HashSet<MapEntity>> targetsPerTurret = new Dictionary<MapEntityComponentDefendAi, HashSet<MapEntity>>();
        /// <summary>
        /// Entries are processed in insertion order, so a turret added and then removed before the
        /// next Simulate is registered and then unregistered.
        /// </summary>
        private List<Pair<MapEntityComponentDefendAi, bool>> addedRemovedTurrets = new List<Pair<MapEntityComponentDefendAi, bool>>();

        public TurretAiSystem(MapInstance map) {
            this.map = map;
            map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackable>(this.AddAttackable, this.RemoveAttackable);
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackable>(this.AddAttackable, this.RemoveAttackable);
            map.UnitsManager.RegisterComponentHandler<MapEntityComponentDefendAi>(this.AddAi, this.RemoveAi);
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentDefendAi>(this.AddAi, this.RemoveAi);
            PubsubManager.Instance.onUnitVisibleStatusChanged += UnitVisibilityChanged;
        }

        public void Simulate(float deltaTime) {
            HandleAddedRemovedAis();
            foreach (var ai in ais) {
                ai.GiveOrders(this);
            }
        }

        /// <summary>
        /// Candidates come from the tiles the turret covers, which are wider than its range, so an
        /// exact squared-distance check follows. The result is the first match in HashSet order,
        /// not the nearest target.
        /// </summary>
        public MapEntityComponentAttackable GetTargetInRange(MapEntityComponentAttacker attacker, MapEntityComponentDefendAi ai) {
            var targets = targetsPerTurret.GetOrDefault(ai);
            if (targets == null) {
                return null;
            }

            var rangeSqr = attacker.Range;
            rangeSqr *= rangeSqr;
            var centerPosition = ai.MapEntity.CenterPosition;
            var target = targets.FirstOrDefault((x) => activeTargetComps.ContainsKey(x) && MapUtils.GetDistanceSquared(x.CenterPosition, centerPosition) <= rangeSqr);
            if (target != null) {
                return activeTargetComps[target];
            }
            return null;
        }

        /// <summary>
        /// Is true only for a tracked target that is currently visible.
        /// </summary>
        public bool IsActiveTarget(MapEntityComponentAttackable target) {
            return activeTargetComps.ContainsKey(target.MapEntity);
        }

        /// <summary>
        /// Only components that pass IsValidTarget are tracked. The first TargetGridChanged call
        /// indexes the target's current tile, and the subscription keeps that index up to date on
        /// later moves.
        /// </summary>
        protected void AddAttackable(MapEntityComponentAttackable component) {
            if (this.IsValidTarget(component)) {
                allTargetComps[component.MapEntity] = component;
                activeTargetComps[component.MapEntity] = component;
                TargetGridChanged(component.MapEntity);
                component.MapEntity.onGridChanged += TargetGridChanged;
            }
        }

        protected void RemoveAttackable(MapEntityComponentAttackable component) {
            if (allTargetComps.ContainsKey(component.MapEntity)) {
                var target = component.MapEntity;
                activeTargetComps.Remove(target);
                allTargetComps.Remove(target);
                target.onGridChanged -= TargetGridChanged;
                // Each turret's reverse entry is cleared before the target's own entry is dropped,
                // so neither index keeps a link to the removed target.
                var turretsByTarget = turretsPerTarget.GetOrDefault(target);
                if (turretsByTarget != null) {
                    foreach(var turret in turretsByTarget) {
                        targetsPerTurret.RemoveAndDeleteIfLast(turret, target);
                    }
                    turretsPerTarget.Remove(target);
                }
            }
        }

        /// <summary>
        /// The AI joins ais at once, but its tiles are indexed only at the next Simulate.
        /// </summary>
        protected void AddAi(MapEntityComponentDefendAi component) {
            ais.Add(component);
            addedRemovedTurrets.Add(new Pair<MapEntityComponentDefendAi, bool>(component, true));
        }

        protected void RemoveAi(MapEntityComponentDefendAi component) {
            ais.Remove(component);
            addedRemovedTurrets.Add(new Pair<MapEntityComponentDefendAi, bool>(component, false));
        }

        /// <summary>
        /// Must run before GiveOrders so that newly added turrets already see the targets inside
        /// their tiles.
        /// </summary>
        private void HandleAddedRemovedAis() {
            foreach (var ai in addedRemovedTurrets) {
                var turret = ai.first;
                if (ai.second) {
                    foreach (var x in GetAiTiles(turret)) {
                        turretsPerGrid.GetOrAddNew(x).Add(turret);
                    }
                    // An enemy-owned turret scans Player units and any other turret scans Enemy
                    // units. Only units from UnitPositionManager are scanned here; other targets
                    // link when their grid changes.
                    var oppositeOwner = ai.first.MapEntity.IsEnemy ? UnitPositionManager.UnitOwner.Player : UnitPositionManager.UnitOwner.Enemy;
                    foreach (var x in GetAiTiles(turret)) {
                        foreach (var target in map.UnitsManager.UnitPositionManager.GetUnitsInGrid(x.ToStruct(), oppositeOwner).Where((x) => x.Attackable != null && IsValidTarget(x.Attackable))) {
                            TargetGridChanged(target);
                        }
                    }
                } else {
                    // The tiles are recomputed from the current range and position, so they match
                    // the registered tiles only if neither has changed since the add.
                    foreach (var x in GetAiTiles(turret)) {
                        turretsPerGrid.GetOrDefault(x)?.Remove(turret);;
                    }
                    var targetCollection = targetsPerTurret.GetOrDefault(turret);
                    if (targetCollection != null) {
                        foreach (var target in targetCollection) {
                            turretsPerTarget.RemoveAndDeleteIfLast(target, turret);
                        }
                        targetsPerTurret.Remove(turret);
                    }
                }
            }
            addedRemovedTurrets.Clear();
        }

        /// <summary>
        /// Covers tiles within Range+2.1 of the center tile. For example, Range 3 gives a radius of
        /// 5.1 and delta 6, so a 13×13 square is scanned and tiles with a squared distance of 26.01
        /// or less are kept. It returns the map's shared AllGridPositions instances.
        /// </summary>
        private List<GridPosition> GetAiTiles(MapEntityComponentDefendAi ai) {
            var range = ai.Attacker.Range + 2.1f;
            var rangeSqr = range * range;
            var delta = Mathf.CeilToInt(range);
            var center = ai.MapEntity.CenterPosition.ToGridPositionStruct();
            var list = new List<GridPosition>();
            for (var deltaX = -delta; deltaX <= delta; ++deltaX) {
                for (var deltaY = -delta; deltaY <= delta; ++deltaY) {
                    var x = deltaX + center.x;
                    var y = deltaY + center.y;
                    if (map.IsInBounds(x, y) && MapUtils.GetDistanceSquared(x, y, center.x, center.y) <= rangeSqr) {
                        list.Add(map.AllGridPositions[x, y]);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Only the "enemy" attackable tag counts, whoever owns the turret.
        /// </summary>
        protected bool IsValidTarget(MapEntityComponentAttackable component) {
            return component.IsAttackableTag("enemy");
        }

        /// <summary>
        /// Visibility changes for untracked units are ignored. A hidden target keeps its grid
        /// links, so showing it again needs no reindexing.
        /// </summary>
        protected void UnitVisibilityChanged(Unit unit, bool isVisible) {
            if (allTargetComps.ContainsKey(unit)) {
                if (isVisible) {
                    activeTargetComps[unit] = allTargetComps[unit];
                } else {
                    activeTargetComps.Remove(unit);
                }
            }
        }

        /// <summary>
        /// Brings the links in line with the turrets covering the target's new tile. For example, a
        /// move from a tile covered by {t1,t2} to one covered by {t2,t3} unlinks t1, keeps t2 and
        /// links t3.
        /// </summary>
        protected void TargetGridChanged(MapEntity potentialTarget) {
            var newAis = turretsPerGrid.GetOrDefault(potentialTarget.GridPosition);
            var aisByTarget = turretsPerTarget.GetOrDefault(potentialTarget);
            if (aisByTarget != null) {
                var removeAis = newAis == null ? aisByTarget.ToArray() : aisByTarget.Where((x) => !newAis.Contains(x)).ToArray();
                foreach (var ai in removeAis) {
                    targetsPerTurret.RemoveAndDeleteIfLast(ai, potentialTarget);
                    aisByTarget.Remove(ai);
                }
                // The entry is dropped only when no turret covers the new tile. An empty covering
                // set leaves an empty entry in place.
                if (aisByTarget.Count == 0 && newAis == null) {
                    turretsPerTarget.Remove(potentialTarget);
                }
            }
            
            if (newAis != null) {
                if (aisByTarget == null) {
                    aisByTarget = turretsPerTarget.GetOrAddNew(potentialTarget);
                }
                foreach (var ai in newAis) {
                    aisByTarget.Add(ai);
                    targetsPerTurret.GetOrAddNew(ai).Add(potentialTarget);
                }
            }
        }
    }
}
