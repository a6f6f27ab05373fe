/*
 * Restricts construction to cells that hold a required map object. The constructor resolves the
 * required object type and builds the failure message once. CanBuild expands the placement into
 * grid cells and asks the map's build-on-object manager about each, stopping at the first cell
 * without the object. When the required object is the city tile, a city-specific message replaces
 * the generic one that names the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

using GridPosition = Infrastructure.GridPosition;

namespace RalsaNo
{
	public class ConstructionComponentBuildOnObject : TypeComponent, IBuildLimitsComponent
	{
		public MapObjectType RequiredObj { get; protected set; }

		/// <summary>
		/// Prepared once in the constructor and handed out for every failing cell.
		/// </summary>
		protected string failMessage;

		protected ConstructionType ConstructionType => (ConstructionType)(this.TypeEntity.Type);

		public ConstructionComponentBuildOnObject(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			if (!(entity.Type is ConstructionType))
				Debug.LogException(new LoggedException("ConstructionComponentBuildOnObject did not receive a construction type but " + entity.Type.GetType().Name));

			this.RequiredObj = TypesManager.GetByKeyWithNull<MapObjectType>(componentConfig.GetValueOrDefault<string>(ConfigConstants.PropertyMapObject, null));
			this.failMessage = (RequiredObj.Key == ConfigConstants.ObjectCityTile) ? TextUtils.GetText("messages.build.cantbuild.incity") : TextUtils.GetText("messages.build.cantbuild.onobject", RequiredObj.Name);
		}

		public bool CanBuild(MapInstance map, WorldPosition position, int rotation, out string failMessage)
		{
			MapObjectPositionCalc positionCalc = new MapObjectPositionCalc(position, ConstructionType.ConstructedObject.Size, rotation, true);
			foreach (GridPosition target in positionCalc.gridPositions)
			{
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
			return map.BuildOnObjectManager.DoesTileHaveObj(RequiredObj, pos);
		}

		private bool CanBuildOnTile(MapInstance map, GridPosition pos, out string failMessage)
		{
			// The message is set even when the cell passes; CanBuild replaces it with null only
			// after all cells pass.
			failMessage = this.failMessage;
			return IsValidBuildtileForDisplay(map, pos);
		}
	}
}
