namespace Infrastructure
{
	/// <summary>
	/// Gives out entity ids that stay unique across saves, as the counter lives in the saved state.
	/// </summary>
	public class ObjectIdsManager
	{
		private readonly ObjectIdsManagerState state;

		public ObjectIdsManager(ObjectIdsManagerState state)
		{
			this.state = state;
		}

		public uint GetNextId()
		{
			return state.nextId++;
		}
	}
}
