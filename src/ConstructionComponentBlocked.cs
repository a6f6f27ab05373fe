/*
 * Decides whether a construction may be placed on tiles blocked by tags. CanBuild expands the
 * placement position, footprint size and rotation into grid cells and checks each through
 * CanBuildOnTile. CanBuildOnTile reuses IsValidBuildtileForDisplay and picks a failure message,
 * switching to a rift-specific text when the cell lies within the raid spawner's blocking
 * distance. Gate constructions may skip the check on their anchor cell when rails lie there. The
 * tag set needed for the whitelist case is built on the first display check and then kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

using GridPosition = Infrastructure.GridPosition;

namespace RalsaNo
{
	public class ConstructionComponentBlocked : TypeComponent, IBuildLimitsComponent
	{
		protected string blockTag;
		protected HashSet<string> allowTags;
		protected bool isGate;

		/// <summary>
		/// Built from blockTag on the first whitelist check in IsValidBuildtileForDisplay and
		/// reused afterwards.
		/// </summary>
		protected HashSet<string> blockTagHashset;

		protected ConstructionType ConstructionType => (ConstructionType)(this.TypeEntity.Type);

		public ConstructionComponentBlocked(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			// A type mismatch is only logged, not thrown, so the component is still created.
			if (!(entity.Type is ConstructionType))
				Debug.LogException(new LoggedException("ConstructionComponentBlocked did not receive a construction type but " + entity.Type.GetType().Name));

			this.blockTag = componentConfig.GetValue<string>(ConfigConstants.PropertyTag);
			this.allowTags = ConfigUtils.ParseSet(componentConfig, "whitelist");
			this.isGate = componentConfig.GetValueOrDefault<bool>("is-gate", false);
		}

		public bool CanBuild(MapInstance map, WorldPosition position, int rotation, out string failMessage)
		{
			MapObjectPositionCalc positionCalc = new MapObjectPositionCalc(position, ConstructionType.ConstructedObject.Size, rotation, true);
			// For gates, each cell is compared with this cell, the one the placement position
			// itself falls in; rails there let a gate skip the blocked check for that cell only.
			GridPosition gridPos = position.ToGridPosition();
			// The first failing cell ends the whole check, and its message is returned.
			foreach (GridPosition target in positionCalc.gridPositions)
			{
				// special case for gates
				if (this.isGate && target == gridPos)
				{
					// check if on rails:
					if (!map.ObjectsManager.GetObjectsInTile(target).Where(x => x.Type.Key == ConfigConstants.ObjectRails).IsEmpty())
					{
						continue;
					}
				}

				if (!CanBuildOnTile(map, target, out failMessage))
				{
					return false;
				}
			}
			failMessage = null;
			return true;
		}

		public bool IsValidBuildtileForDisplay(MapInstance map, GridPosition pos)
		{
			// With a whitelist, the single tag is wrapped in a set so the overload taking block
			// and allow sets can be used; without a whitelist the single-tag overload is called.
			if (this.allowTags != null)
			{
				// allow tags case:
				if (this.blockTagHashset == null)
					this.blockTagHashset = Utils.MakeHashset(this.blockTag);
				return !map.BlockedTilesManager.IsTileBlocked(pos.x, pos.y, this.blockTagHashset, this.allowTags);
			}
			return !map.BlockedTilesManager.IsTileBlocked(pos.x, pos.y, this.blockTag);
		}

		private bool CanBuildOnTile(MapInstance map, GridPosition pos, out string failMessage)
		{
			bool result = IsValidBuildtileForDisplay(map, pos);

			failMessage = result ? null : TextUtils.GetText("messages.build.cantbuild.blocked");

			// The rift text replaces the generic message only when the cell is both blocked and
			// near a spawner.
			if (!result && IsNearRaidSpawner(map, pos))
			{
				failMessage = TextUtils.GetText("messages.build.cantbuild.blocked-rift");
			}

			return result;
		}

		private bool IsNearRaidSpawner(MapInstance map, GridPosition pos)
		{
			// Usually there are so few raid spawners, it's just faster to loop over them instead
			// of using the cached neighbor information.
			MapObjTypeComponentBlockAround raidBlocker = TypesManager.GetByKeyWithNull<MapObjectType>("raid-spawner")
				.TypeComponents.GetComponentOfType<MapObjTypeComponentBlockAround>();
			
			// Returns false when the spawner type has no block-around component or the raid system
			// has no spawner positions.
			if (raidBlocker == null || map.EnemyRaidSystem.SpawnerPositions == null)
				return false;

			int distance = raidBlocker.Distance;
			foreach (GridPosition spawnerLoc in map.EnemyRaidSystem.SpawnerPositions)
			{
				int xDist = Mathf.Abs(pos.x - spawnerLoc.x);
				int yDist = Mathf.Abs(pos.y - spawnerLoc.y);
				// Diagonal blocking uses the larger axis distance, otherwise the sum: for an
				// offset of (3, 2) that is 3 versus 5, so with Distance 4 only the diagonal case
				// counts as near.
				int dist = raidBlocker.AllowDiagonal ? Mathf.Max(xDist, yDist) : xDist + yDist;
				if (dist <= distance)
					return true;
			}
			return false;
		}
	}
}
