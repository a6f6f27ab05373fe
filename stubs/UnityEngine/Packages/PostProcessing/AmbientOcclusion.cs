// Stands in for UnityEngine.Rendering.PostProcessing.AmbientOcclusion: keeps its quality; leaves out the other settings and renders nothing.
namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class AmbientOcclusion : PostProcessEffectSettings
	{
		public ParameterOverride<AmbientOcclusionQuality> quality = new ParameterOverride<AmbientOcclusionQuality>();
	}
}
