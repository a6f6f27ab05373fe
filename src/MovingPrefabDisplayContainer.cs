/*
 * Display container that sends position, rotation and change notifications to a single object that
 * acts as both provider and dispatcher.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MovingPrefabDisplayContainer : PrefabDisplayContainer
	{
		protected IPositionChangeAndProvider changeDispatcher;

		public override IPositionChangeDispatcher PositionChangeDispatcher => changeDispatcher;

		public override Vector3 PrefabPosition => changeDispatcher.PrefabPosition;

		public override Vector3 EulerAngles => changeDispatcher.EulerAngles;

		/// <summary>
		/// The position and angles given here only seed the base fields. The overrides read the
		/// dispatcher instead.
		/// </summary>
		public MovingPrefabDisplayContainer(string prefabName, Vector3 prefabPosition, Vector3 eulerAngles, string objectName, IPositionChangeAndProvider changeDispatcher) : base(prefabName, prefabPosition, eulerAngles, objectName)
		{
			this.changeDispatcher = changeDispatcher;
		}
	}
}
