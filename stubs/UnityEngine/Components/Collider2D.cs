// Stand-in for the engine's Collider2D: a component the game only holds; simulates nothing.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
	}
}
