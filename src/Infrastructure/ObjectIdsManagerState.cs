using System;

namespace Infrastructure
{
	/// <summary>
	/// The next id to give; 0 stays free to mean none.
	/// </summary>
	[Serializable]
	public class ObjectIdsManagerState
	{
		public uint nextId = 1;
	}
}
