namespace Infrastructure
{
	/// <summary>
	/// Marks a component as a task given to an entity, so all of them can be found and cancelled.
	/// </summary>
	public interface ITask
	{
	}
}
