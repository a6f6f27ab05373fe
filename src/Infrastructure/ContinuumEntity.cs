using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// A moving unit as the continuum flow field sees it: where it is and how fast it goes.
	/// </summary>
	public struct ContinuumEntity
	{
		public Vector2 position;
		public Vector2 velocity;

		public ContinuumEntity(Vector2 position, Vector2 velocity)
		{
			this.position = position;
			this.velocity = velocity;
		}
	}
}
