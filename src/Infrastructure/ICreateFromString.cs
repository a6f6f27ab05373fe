namespace Infrastructure
{
	/// <summary>
	/// Marks a class that a config string is read into; it has a constructor taking the string.
	/// </summary>
	public interface ICreateFromString
	{
	}
}
