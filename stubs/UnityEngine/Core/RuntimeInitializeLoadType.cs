// Stands in for UnityEngine.RuntimeInitializeLoadType, when a startup method runs; nothing left out.
namespace UnityEngine
{
	public enum RuntimeInitializeLoadType
	{
		AfterSceneLoad,
		BeforeSceneLoad,
		AfterAssembliesLoaded
	}
}
