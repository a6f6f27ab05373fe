namespace Infrastructure
{
	/// <summary>
	/// Marks a component that its entity drops once it has finished caching.
	/// </summary>
	public interface IRemoveAfterInit
	{
	}
}
