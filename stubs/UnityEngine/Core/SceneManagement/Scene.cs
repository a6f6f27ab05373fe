// Stands in for UnityEngine.SceneManagement.Scene: a scene's name; leaves out build index and root object queries.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal Scene(string name)
		{
			this.name = name;
		}

		public string name { get; }

		public override string ToString() => name;
	}
}
