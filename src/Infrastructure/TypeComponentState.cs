using System;

namespace Infrastructure
{
	/// <summary>
	/// State of a type component: its config, from which CreateComponent makes the class it names.
	/// Type components are never saved.
	/// </summary>
	public class TypeComponentState : GameComponentState
	{
		private readonly ConfigEntity config;

		public TypeComponentState(ConfigEntity config) : base(null)
		{
			this.config = config;
		}

		public override GameComponent CreateComponent(GameEntity obj)
		{
			return (GameComponent)Activator.CreateInstance(TypeBase.FindComponentClass(config), this, (TypeEntity)obj, config);
		}
	}
}
