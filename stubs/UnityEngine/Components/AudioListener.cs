// Stand-in for the engine's AudioListener: a component that can be switched on and off; hears nothing.
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
	}
}
