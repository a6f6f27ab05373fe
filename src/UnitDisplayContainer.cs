/*
 * Display container for a unit. Position comes from a delegate on each access, while rotation and
 * change notifications come from the unit stored as MapEntity.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class UnitDisplayContainer : PrefabDisplayContainer, IUnitDisplayInstance
	{
		protected Func<Vector3> positionGetter;

		public override Vector3 PrefabPosition => positionGetter();
		public override Vector3 EulerAngles => MapEntity.EulerAngles;
		public override IPositionChangeDispatcher PositionChangeDispatcher => MapEntity;
		public bool IsOnFloor { get; protected set; }
		public WorldPosition WorldPosition => WorldPosition.FromVector3(positionGetter());
		public MapEntity MapEntity { get; protected set; }

		/// <summary>
		/// The base gets zero angles and one call of the getter as its seed position. The overrides
		/// shadow both of these stored values.
		/// </summary>
		public UnitDisplayContainer(string prefabName, Func<Vector3> positionGetter, bool isOnFloor, string objectName, Unit unit) : base(prefabName, positionGetter(), Vector3.zero, objectName)
		{
			this.positionGetter = positionGetter;
			IsOnFloor = isOnFloor;
			MapEntity = unit;
		}
	}
}
