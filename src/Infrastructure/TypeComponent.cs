using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// A component of a type (under "typecomponents" in its config), built once per type.
	/// </summary>
	public class TypeComponent : GameComponent
	{
		public TypeEntity TypeEntity => (TypeEntity)entity;

		/// <summary>
		/// Shown in the type's descriptions; empty for none.
		/// </summary>
		public string DescriptionText { get; protected set; }

		public TypeComponent(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity)
		{
		}

		/// <summary>
		/// The description as one text widget; null when there is none.
		/// </summary>
		public virtual List<DisplayBuilderWidgetData> GetDisplayBuilderData()
		{
			if (string.IsNullOrEmpty(DescriptionText))
			{
				return null;
			}
			var data = new List<DisplayBuilderWidgetData>();
			data.AddText(DescriptionText);
			return data;
		}
	}
}
