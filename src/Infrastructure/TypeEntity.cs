namespace Infrastructure
{
	/// <summary>
	/// Holds the components of a type (its TypeComponents), shared by every entity of the type.
	/// </summary>
	public class TypeEntity : GameEntity
	{
		public TypeBase Type { get; }

		public TypeEntity(TypeBase type) : base(new GameEntityState(0, null))
		{
			Type = type;
		}
	}
}
