// Stand-in for the engine's MeshFilter: keeps its mesh; nothing left out that the game uses.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			get => sharedMesh ??= new Mesh();
			set => sharedMesh = value;
		}
	}
}
