namespace RalsaNo
{
	/// <summary>
	/// A component that runs a ProductionElement for its map object.
	/// </summary>
	public interface IProductionOwner
	{
		MapObject MapObject { get; }
	}
}
