// Stands in for UnityEngine.SceneManagement.LoadSceneMode; nothing left out.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}
}
