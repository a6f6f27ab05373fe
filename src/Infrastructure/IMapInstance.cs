namespace Infrastructure
{
	/// <summary>
	/// A tile map of a fixed size; MapInstanceExtensions searches it.
	/// </summary>
	public interface IMapInstance
	{
		GridPosition Size { get; }
	}
}
