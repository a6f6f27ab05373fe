/*
 * Basic display record for one named prefab with a fixed position, rotation and object name, and
 * no change dispatcher. The members are virtual so subclasses can return live values.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class PrefabDisplayContainer : IPrefabDisplayInstance, IDisplayInstance
	{
		protected Vector3 prefabPosition;
		public virtual Vector3 PrefabPosition => prefabPosition;
		public virtual Vector3 EulerAngles { get; protected set; }
		public virtual IPositionChangeDispatcher PositionChangeDispatcher => null;
		public string PrefabName { get; protected set; }
		public string ObjectName { get; protected set; }

		public PrefabDisplayContainer(string prefabName, Vector3 prefabPosition, Vector3 eulerAngles, string objectName)
		{
			PrefabName = prefabName;
			this.prefabPosition = prefabPosition;
			ObjectName = objectName;
			EulerAngles = eulerAngles;
		}

	}
}
