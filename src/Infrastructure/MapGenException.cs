using System;

namespace Infrastructure
{
	/// <summary>
	/// Map generation failed for this try; a new try with other random numbers may succeed.
	/// </summary>
	public class MapGenException : Exception
	{
		public MapGenException(string message) : base(message)
		{
		}
	}
}
