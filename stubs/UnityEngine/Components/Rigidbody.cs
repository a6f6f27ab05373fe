// Stand-in for the engine's Rigidbody: MovePosition places the object at once; no forces, gravity or collisions are simulated.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}
	}
}
