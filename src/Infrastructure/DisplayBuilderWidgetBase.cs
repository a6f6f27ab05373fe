using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// A widget that DisplayBuilderScript builds from its DisplayBuilderWidgetData.
	/// </summary>
	public abstract class DisplayBuilderWidgetBase : MonoBehaviour
	{
		public abstract void Initialize(object initData);
	}
}
