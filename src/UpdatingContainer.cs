/*
 * A container of identifiable items that meets IRequiresUpdate by running a caller-supplied
 * updater on itself whenever DoUpdate is called. The updater receives the container, so it can
 * read or change the items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using Object = UnityEngine.Object;
using static Infrastructure.Utils;
using static Infrastructure.ExtensionUtils;

namespace RalsaNo
{
	[Serializable]
	public class UpdatingContainer<T> : MyContainer<T>, IRequiresUpdate
		where T : IIdentifiable
	{
		#region Inspector

		#endregion

		#region Fields

		protected Action<UpdatingContainer<T>> updater;

		#endregion

		#region Properties

		#endregion

		#region Constructors

		public UpdatingContainer(Action<UpdatingContainer<T>> updater)
		{
			this.updater = updater;
		}

		public UpdatingContainer(IEnumerable<T> items, Action<UpdatingContainer<T>> updater) : base(items)
		{
			this.updater = updater;
		}

		#endregion

		#region Methods

		public void DoUpdate()
		{
			// Needs a non-null updater from the constructor; each call runs it once,
			// synchronously.
			updater.Invoke(this);
		}

		#endregion
	}
}
