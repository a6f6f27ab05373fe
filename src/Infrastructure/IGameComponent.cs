namespace Infrastructure
{
	/// <summary>
	/// The interfaces of components extend this, so the component behind one can be had.
	/// </summary>
	public interface IGameComponent
	{
		GameComponent ThisComponent { get; }
	}
}
