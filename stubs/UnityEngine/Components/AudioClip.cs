// Stand-in for the engine's AudioClip: a named clip of a length; holds no samples (the blank clip that Resources.Load gives lasts 0 s).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; protected set; }
	}
}
