using UnityEngine;
using UnityEngine.UI;

namespace Infrastructure
{
	/// <summary>
	/// A gap between widgets, of the height asked for, or the prefab's own where none is.
	/// </summary>
	public class DisplayBuilderWidgetSeparator : DisplayBuilderWidgetBase
	{
		[SerializeField]
		private LayoutElement layout;

		public override void Initialize(object initData)
		{
			if (initData is float height && height >= 0f)
			{
				layout.preferredHeight = height;
			}
		}
	}
}
