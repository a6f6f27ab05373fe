/*
 * Builds a hover or info panel from a list of widget descriptions. It clears the container, then
 * loads each prefab by name from Prefabs/UI/HoverWidgets, places it under the container and passes
 * it its init object.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{

	public class DisplayBuilderScript : MonoBehaviour
	{
		[SerializeField] Transform widgetsContainer;
		public void Initialize(IEnumerable<DisplayBuilderWidgetData> hoverWidgets)
		{
			widgetsContainer.DestroyChildren();

			foreach (DisplayBuilderWidgetData hoverWidget in hoverWidgets)
			{
				InstantiateWidget(hoverWidget);
			}
		}

		protected void InstantiateWidget(DisplayBuilderWidgetData widgetData)
		{
			// The prefab name must match a resource in that folder. The init object's type must
			// suit the widget that prefab holds.
			DisplayBuilderWidgetBase widget = Utils.InstantiateChild(ResourceLoader<DisplayBuilderWidgetBase>.GetResource("Prefabs/UI/HoverWidgets", widgetData.widgetPrefabName, false), widgetsContainer);
			widget.Initialize(widgetData.initData);
		}
	}
}
