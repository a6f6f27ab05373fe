namespace Infrastructure
{
	/// <summary>
	/// A node of a conveyor graph: the tile where carried items stand.
	/// </summary>
	public interface IConveyorMoveNode
	{
		GridPosition NodePosition { get; }
	}
}
