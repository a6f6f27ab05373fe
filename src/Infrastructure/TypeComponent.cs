using System.Collections.Generic;

namespace Infrastructure
{
	/// <summary>
	/// A component of a type (under "typecomponents" in its config), built once per type.
	/// </summary>
	public class TypeComponent : GameComponent
	{
		protected ConfigEntity componentConfig;

		public TypeEntity TypeEntity => (TypeEntity)entity;
		public TypeBase TypeBase => TypeEntity.Type;

		/// <summary>
		/// Shown in the type's descriptions; empty for none.
		/// </summary>
		public string DescriptionText { get; protected set; }

		public TypeComponent(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity)
		{
			this.componentConfig = componentConfig;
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
