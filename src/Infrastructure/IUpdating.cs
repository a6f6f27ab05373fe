using System;

namespace Infrastructure
{
	/// <summary>
	/// Data whose display must refresh when onUpdated fires.
	/// </summary>
	public interface IUpdating
	{
		event Action onUpdated;
	}
}
