/*
 * Allows a construction only where every cell it would cover is connected to the map's power
 * system. CanBuild expands position, footprint size and rotation into grid cells and checks each
 * with the power system. On the first unconnected cell it returns false with a power failure
 * message prepared once in the constructor.
 */
using System;
using UnityEngine;
using Infrastructure;

using GridPosition = Infrastructure.GridPosition;

namespace RalsaNo
{
	public class ConstructionComponentPowerRequired : TypeComponent, IBuildLimitsComponent
	{
		/// <summary>
		/// Looked up once at construction and reused for every failure.
		/// </summary>
		protected string failMessage;

		protected ConstructionType ConstructionType => (ConstructionType)(this.TypeEntity.Type);

		public ConstructionComponentPowerRequired(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig)
		{
			if (!(entity.Type is ConstructionType))
				Debug.LogException(new LoggedException("ConstructionComponentObjectRequired did not receive a construction type but " + entity.Type.GetType().Name));

			this.failMessage = TextUtils.GetText("messages.build.cantbuild.power");
		}

		public bool CanBuild(MapInstance map, WorldPosition position, int rotation, out string failMessage)
		{
			MapObjectPositionCalc positionCalc = new MapObjectPositionCalc(position, ConstructionType.ConstructedObject.Size, rotation, true);
			foreach (GridPosition target in positionCalc.gridPositions)
			{
				if (!CanBuildOntile(map, target, out failMessage))
				{
					return false;
				}
			}
			failMessage = null;
			return true;
		}

		public bool IsValidBuildtileForDisplay(MapInstance map, GridPosition pos)
		{
			return map.PowerSystem.IsConnected(pos);
		}

		private bool CanBuildOntile(MapInstance map, GridPosition pos, out string failMessage)
		{
			// Set before the check regardless of the result; CanBuild clears it only after every
			// cell passes.
			failMessage = this.failMessage;
			return IsValidBuildtileForDisplay(map, pos);
		}
	}
}
