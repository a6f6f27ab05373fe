namespace Infrastructure
{
	public interface IGameEntity
	{
		uint EntityId { get; }
	}
}
