/*
 * Describes a grid of prefabs filled inside a container prefab. It holds a 2D array of prefab
 * names, the container prefab name, a position, a rotation and an object name, all set at
 * construction.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class FillPrefabDisplayContainer : IDisplayInstance
	{
		protected Vector3 prefabPosition;
		protected string[,] prefabNames;



		public virtual Vector3 PrefabPosition => prefabPosition;

		public virtual Vector3 EulerAngles { get; protected set; }

		public virtual IPositionChangeDispatcher PositionChangeDispatcher => null;

		public string ObjectName { get; protected set; }

		public string ContainerPrefabName { get; protected set; }

		public string[,] PrefabNames => prefabNames;

		public GridPosition Size { get; protected set; }

		public FillPrefabDisplayContainer(string[,] prefabNames, string containerPrefabName, Vector3 prefabPosition, Vector3 eulerAngles, string objectName)
		{
			this.prefabNames = prefabNames;
			ContainerPrefabName = containerPrefabName;
			// Size is computed once from SizeX and SizeY of the array. The array is kept by
			// reference, so later writes to it show through PrefabNames but do not change Size.
			Size = new GridPosition(prefabNames.SizeX(), prefabNames.SizeY());
			this.prefabPosition = prefabPosition;
			ObjectName = objectName;
			EulerAngles = eulerAngles;
		}

	}
}
