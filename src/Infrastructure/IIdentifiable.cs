namespace Infrastructure
{
	/// <summary>
	/// Something with a string key that lists and containers find it by.
	/// </summary>
	public interface IIdentifiable
	{
		string Key { get; }
	}
}
