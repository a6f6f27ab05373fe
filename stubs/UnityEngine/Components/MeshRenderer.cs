// Stand-in for the engine's MeshRenderer: a Renderer that draws nothing; nothing of its own.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
