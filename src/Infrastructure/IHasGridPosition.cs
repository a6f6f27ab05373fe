namespace Infrastructure
{
	/// <summary>
	/// Something that stands on one grid tile.
	/// </summary>
	public interface IHasGridPosition
	{
		GridPosition GridPosition { get; }
	}
}
