using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// One widget of a hover or info display: the prefab to build and the data it is initialized with.
	/// </summary>
	public class DisplayBuilderWidgetData
	{
		public string widgetPrefabName;
		public object initData;

		public static List<DisplayBuilderWidgetData> GetTitleAndTextData(string title, string text)
		{
			var data = new List<DisplayBuilderWidgetData>();
			data.AddTitle(title);
			data.AddText(text);
			return data;
		}
	}
}
