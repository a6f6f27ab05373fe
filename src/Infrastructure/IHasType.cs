namespace Infrastructure
{
	/// <summary>
	/// A live object made from a config type.
	/// </summary>
	public interface IHasType
	{
		TypeBase TypeBase { get; }
	}
}
