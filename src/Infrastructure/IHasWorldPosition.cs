namespace Infrastructure
{
	/// <summary>
	/// Something with a point position in world space.
	/// </summary>
	public interface IHasWorldPosition
	{
		WorldPosition WorldPosition { get; }
	}
}
