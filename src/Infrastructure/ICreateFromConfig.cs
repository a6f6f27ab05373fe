namespace Infrastructure
{
	/// <summary>
	/// Marks a class that config values are read into; it has a constructor taking the ConfigEntity.
	/// </summary>
	public interface ICreateFromConfig
	{
	}
}
