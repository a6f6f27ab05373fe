// Stand-in for the engine's Light: keeps its colour, intensity and per-layer shadow distances; lights nothing.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float[] layerShadowCullDistances { get; set; } = new float[32];
	}
}
