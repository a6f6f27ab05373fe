/*
 * Gives an entity's numeric id and the GameEntity object behind the interface.
 */
namespace Infrastructure
{
	public interface IGameEntity
	{
		uint EntityId { get; }

		GameEntity ThisEntity { get; }
	}
}
