namespace Infrastructure
{
	/// <summary>
	/// Something that can tell its point closest to a world position, for distances to its edge.
	/// </summary>
	public interface IHasDistanceCalc
	{
		WorldPosition GetClosestWorldPoint(WorldPosition pos);
	}
}
