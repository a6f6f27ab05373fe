// Stands in for UnityEngine.Rendering.PostProcessing.AmbientOcclusionQuality, the quality levels of ambient occlusion; nothing left out.
namespace UnityEngine.Rendering.PostProcessing
{
	public enum AmbientOcclusionQuality
	{
		Lowest,
		Low,
		Medium,
		High,
		Ultra
	}
}
