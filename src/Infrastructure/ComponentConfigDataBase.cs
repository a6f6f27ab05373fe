using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// Base of the ComponentConfigData that a component class nests: its config read once per type,
	/// for descriptions of the type.
	/// </summary>
	public abstract class ComponentConfigDataBase
	{
		public virtual string GetDescriptionText()
		{
			return null;
		}

		/// <summary>
		/// Adds the description as a text widget, when there is one.
		/// </summary>
		public virtual void AddDisplayBuilderData(List<DisplayBuilderWidgetData> displayData)
		{
			var text = GetDescriptionText();
			if (!string.IsNullOrEmpty(text))
			{
				displayData.AddText(text);
			}
		}
	}
}
