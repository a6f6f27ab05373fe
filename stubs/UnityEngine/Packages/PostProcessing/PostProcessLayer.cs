// Stands in for UnityEngine.Rendering.PostProcessing.PostProcessLayer, the camera side of post processing: keeps the anti-aliasing mode; renders nothing.
namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class PostProcessLayer : MonoBehaviour
	{
		public enum Antialiasing
		{
			None,
			FastApproximateAntialiasing,
			SubpixelMorphologicalAntialiasing,
			TemporalAntialiasing
		}

		public Antialiasing antialiasingMode;
	}
}
