namespace Infrastructure
{
	/// <summary>
	/// Marks the interfaces of components, so they can be looked up on an entity.
	/// </summary>
	public interface IGameComponent
	{
	}
}
