// Stand-in for the engine's Rigidbody2D: keeps a velocity that forces change; nothing moves the body, as no physics steps run.
namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float mass { get; set; } = 1f;

		/// <summary>An impulse changes the velocity at once; a force by one fixed step's worth.</summary>
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
		}
	}
}
