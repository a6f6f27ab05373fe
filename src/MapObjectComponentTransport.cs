/*
 * Gives a transport map object a graph node at its center grid cell and a list of destination
 * cells kept in saved state. On first init with no saved list, the list is seeded from the
 * construction direction component's next cell, if there is one. Adding a present cell or removing
 * an absent one does nothing; actual changes raise onDestinationsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo {
	public class MapObjectComponentTransport : MapObjectComponentGraphNodeBase {

		private Infrastructure.GridPosition gridPosition;
		public override Infrastructure.GridPosition NodePosition => gridPosition;

		public event System.Action<MapObjectComponentTransport> onDestinationsChanged;

		private State.MapObjectComponentTransportState State {
			get { return (State.MapObjectComponentTransportState)state; }
		}
		public MapObjectComponentTransport(State.MapObjectComponentTransportState state, MapObject obj) : base (state, obj){
			// Computed once in the constructor from the object's center.
			gridPosition = obj.CenterPosition.ToGridPosition();
		}

		public override void InitAfterCaching ()
		{
			base.InitAfterCaching ();
			
			if (State.destinations is null) {
				State.destinations = GetDestinationsFromBuildInfo ();
				// Raised only when seeding; a loaded list raises nothing.
				DispatchDestinationsChanged ();
			}
		}

		public System.Collections.Generic.IEnumerable<GridPosition> GetDestinations() {
			// Returns the state list itself, so callers see later additions and removals.
			return State.destinations;
		}

		public void SetDestination(GridPosition dest) {
			if (State.destinations.Contains (dest))
				return;

			this.State.destinations.Add (dest);
			DispatchDestinationsChanged ();
		}

		public void RemoveDestination (GridPosition dest)
		{
			if (!State.destinations.Contains (dest))
				return;
			State.destinations.Remove (dest);
			DispatchDestinationsChanged ();
		}

		protected List<GridPosition> GetDestinationsFromBuildInfo ()
		{
			var constructionDirComponent = MapObject.GetComponentsOfType<MapObjectComponentConstructionDirection> ().FirstOrDefault();
			if (constructionDirComponent is null) {
				return new List<GridPosition> ();
			}
			var nextPosition = constructionDirComponent.NextGrid;
			// With no next cell, an empty list rather than null is stored, so later Contains and
			// Add calls work.
			if (nextPosition == null)
				return new List<GridPosition>();
			else
				return new List<GridPosition> { nextPosition };
		}

		protected void DispatchDestinationsChanged ()
		{
			if (onDestinationsChanged != null) {
				onDestinationsChanged (this);
			}
		}
	}
}
