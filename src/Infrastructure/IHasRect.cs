namespace Infrastructure
{
	/// <summary>
	/// Something covering a rectangle of tiles, both corners inclusive.
	/// </summary>
	public interface IHasRect
	{
		GridPosition BotLeft { get; }
		GridPosition TopRight { get; }
	}
}
