/*
 * Gives map object components connection cells. By default, the in-bounds neighbours of the
 * object's footprint serve as both input and output cells; they are computed on the first request
 * and then cached.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using GridPosition = Infrastructure.GridPosition;

namespace RalsaNo
{
	public class MapObjectComponent : TypedMapEntityComponent, IMapObjectComponent
	{
		/// <summary>
		/// Filled by CalculateConnections on first use and shared by both queries; it is not
		/// recomputed unless CalculateConnections is called again.
		/// </summary>
		List<GridPosition> connections;

		public MapObjectComponent ThisMapObject => this;
		public MapObject MapObject => (MapObject)(this.entity);
		protected State.MapObjectComponentState MapCompState => (State.MapObjectComponentState)this.state;

		public MapObjectComponent(State.MapObjectComponentState state, MapObject obj) : base(state, obj)
		{

		}

		public IEnumerable<GridPosition> GetOutputPositions()
		{
			if (this.connections == null)
			{
				this.CalculateConnections();
			}
			return this.connections;
		}

		public IEnumerable<GridPosition> GetInputPositions()
		{
			// default is the same as output
			if (this.connections == null)
			{
				this.CalculateConnections();
			}
			return this.connections;
		}

		protected void CalculateConnections()
		{
			// default implementation returns all neighbors in bounds
			this.connections = new List<GridPosition>(MapUtils.GetNeighbors(this.MapObject.PositionCalculator,
				DijkstraPathCalculator.StraightCost).Where(x => Map.IsInBounds(x)));
		}

		uint IMapEntityComponent.EntityId => this.EntityId;
	}
}
