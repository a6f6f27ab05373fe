/*
 * Display container that reads position and rotation through delegates on each access instead of
 * storing them. It also exposes a dispatcher that signals position changes.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MovablePrefabDisplayContainer : PrefabDisplayContainer
	{
		protected IPositionChangeDispatcher positionChangeDispatcher;
		protected Func<Vector3> positionGetter;
		protected Func<Vector3> eulerGetter;

		public override Vector3 PrefabPosition => positionGetter();
		public override Vector3 EulerAngles => eulerGetter();
		public override IPositionChangeDispatcher PositionChangeDispatcher => positionChangeDispatcher;

		/// <summary>
		/// Each getter is invoked once here to seed the base fields, so both must work before this
		/// object is fully built. After that, the overrides ignore those stored values.
		/// </summary>
		public MovablePrefabDisplayContainer(string prefabName, Func<Vector3> positionGetter, Func<Vector3> eulerGetter, string objectName, IPositionChangeDispatcher positionChangeDispatcher) : base(prefabName, positionGetter(), eulerGetter(), objectName)
		{
			this.positionChangeDispatcher = positionChangeDispatcher;
			this.positionGetter = positionGetter;
			this.eulerGetter = eulerGetter;
		}
	}
}
