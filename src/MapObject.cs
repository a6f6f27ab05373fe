/*
 * Represents a placed grid object on a map, built from a MapObjectState. Its footprint, corners
 * and distances come from a MapObjectPositionCalc, which is created lazily from the state's world
 * position, type size and rotation and discarded whenever the position changes. It also derives
 * the building's upgrade level from the map's upgrades manager and decides whether the object may
 * be moved.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class MapObject : TypedMapEntity, IHasType, IHasRect
    {
        /// <summary>
        /// Uses the display's placeholder prefab when a display is attached and provides one;
        /// otherwise it falls back to the type's prefab.
        /// </summary>
        public override string PrefabName => Display?.PlaceholderPrefabName ?? MapEntityType.PrefabName;

        public List<GridPosition> Positions => PosCalc.gridPositions;
        public int Rotation => State.rotation;
        public override Vector3 EulerAngles => MapUtils.RotationToEuler(State.rotation);
        public MapObjectType Type => (MapObjectType) MapEntityType;

        public override float VisionRange => StatModifiersManager.Instance.ApplyModifiers(
            Type.VisionRange, this, "vision-range", Type.ModifierSpecifiers);

        public MapObjectPositionCalc PositionCalculator => PosCalc;

        public GridPosition BotLeft => PosCalc.botLeft;
        public GridPosition TopRight => PosCalc.topRight;

        public override bool IsEnemy => false;

        protected MapObjectState State => (MapObjectState)state;
        /// <summary>
        /// Created lazily and cached; SetPosition clears _posCalc so that the next access
        /// recomputes it from the new state.
        /// </summary>
        protected MapObjectPositionCalc PosCalc => _posCalc ??
                                                   (_posCalc = new MapObjectPositionCalc(
                                                       State.worldPosition, Type.Size, State.rotation, false));

        protected MapObjectPositionCalc _posCalc;

        public MapObject(MapObjectState state, MapInstance map): base(state, map)
        {
        }

        public GridPosition GetClosestPosition(GridPosition other)
        {
            return PosCalc.GetClosestPosition(other);
        }

        /* Returns distance multiplied by 100 */
        public int GetDistanceMultiplied(MapObjectPositionCalc other)
        {
            // Picks the other footprint's tile nearest this object's center, then this footprint's
            // tile nearest that one, and measures the distance between those two tiles.
            GridPosition otherGridPos = other.GetClosestPosition(PosCalc.center.ToGridPosition());
            GridPosition myGridPos = GetClosestPosition(otherGridPos);
            return MapUtils.GetDistanceMultiplied(otherGridPos, myGridPos, 141);
        }

        public int GetDistanceMultiplied(MapObject other)
        {
            return GetDistanceMultiplied(other.PosCalc);
        }

        public float GetDistanceSquared(MapObjectPositionCalc other)
        {
            WorldPosition otherWorldPos = other.GetClosestWorldPosition(PosCalc.center);
            return GetDistanceSquared(otherWorldPos);
        }

        public override float GetDistanceSquared(WorldPosition pos)
        {
            return pos.GetDistanceSquared(PosCalc.GetClosestWorldPosition(pos));
        }

        public override WorldPosition GetClosestWorldPoint(WorldPosition pos)
        {
            return PosCalc.GetClosestWorldPosition(pos);
        }

        /// <summary>
        /// Any negative rotation, including the default -1, keeps the current rotation.
        /// </summary>
        public virtual void SetPosition(WorldPosition pos, int rotation = -1)
        {
            if (rotation >= 0)
            {
                State.rotation = rotation;
            }
            _posCalc = null;
            base.SetPosition(pos);
        }

        public MapObjectState _GetState()
        {
            return State;
        }
        
        public float GetWeight()
        {
            return map.TakeoffManager.GetObjWeight(this);
        }
        
        public override IEnumerable<GridPosition> GetPositions()
        {
            return Positions;
        }

        /// <summary>
        /// The current level is one below the first upgrade not yet owned. For example, with levels
        /// 1, 2 and 3 and level 1 owned, nextUpgrade is level 2 and currentLevel is 1. When all are
        /// owned, nextUpgrade is null and the last upgrade's level is returned.
        /// </summary>
        public void GetBuildingLevel(out int currentLevel, out BuildingUpgradeType nextUpgrade)
        {
            MapObjTypeComponentUpgradable comp = Type.UpgradeComp;
            if (comp == null || comp.LevelUpgrades.Count == 0)
            {
                currentLevel = 0;
                nextUpgrade = null;
                return;
            }
            
            nextUpgrade = comp.LevelUpgrades.FirstOrDefault(x => !MapInstance.UpgradesManager.IsUpgradeOwned(x, this));
            if (nextUpgrade == null)
            {
                currentLevel = comp.LevelUpgrades.Last().Level;
                return;
            }
            currentLevel = nextUpgrade.Level - 1;
        }

        /// <summary>
        /// Objects without a construction can never be moved, and CanMoveAnyTime takes precedence
        /// over the raid rule. On the raid path the error text is set even when the move is
        /// allowed, so callers should read it only on false.
        /// </summary>
        public bool CanMoveBuilding(out string errorMessage)
        {
            errorMessage = null;
            if (Type.GetConstruction() == null)
            {
                return false;
            }
            if (Type.CanMoveAnyTime)
            {
                return true;
            }
            if (Type.CanMoveWhenNoRaid)
            {
                errorMessage = TextUtils.GetText("messages.error.cantmoveraid");
                return !GameUtils.IsRaidActiveOrUpcoming;
            }
            return false;
        }

        protected override MapEntityType GetType(int typeId)
        {
            return TypesManager.Instance.GetById<MapObjectType>(typeId);
        }
    }
}
