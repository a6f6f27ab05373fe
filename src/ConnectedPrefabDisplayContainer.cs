/*
 * Holds a connected map object with its display definition so the display system can ask for its
 * prefab name, rotation, grid position and connection-based variants. Every query except position
 * goes to the definition on each access.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class ConnectedPrefabDisplayContainer : IConnectedDisplayInstance, IPrefabDisplayInstance, IDisplayInstance
	{
		protected IConnectedObjectDisplayDefinition display;
		protected MapObject obj;
		public string PrefabName => display.GetPrefabName(obj);
		public Vector3 PrefabPosition { get; protected set; }
		public string ObjectName => display.GetPrefabName(obj);
		public Vector3 EulerAngles => display.GetEulerAngles(obj);
		public IPositionChangeDispatcher PositionChangeDispatcher => null;

		public GridPosition GridPosition => display.GetGridPosition(obj);
		public IConnectedObjectDisplayDefinition DisplayDefinition => display;

		public ConnectedPrefabDisplayContainer(IConnectedObjectDisplayDefinition display, MapObject obj, float height)
		{
			this.display = display;
			this.obj = obj;
			// Position is fixed at construction as the definition's position raised by height
			// along world up, so height 2 adds (0, 2, 0). Later moves of the object are not picked
			// up, and PositionChangeDispatcher is null.
			PrefabPosition = display.GetPrefabPosition(obj) + Vector3.up * height;
		}

		public void GetDisplayFromConnections(ConnectionDirections connections, out string prefabName, out Vector3 euler)
		{
			display.GetDisplayFromConnections(connections, out prefabName, out euler);
		}
	}
}
