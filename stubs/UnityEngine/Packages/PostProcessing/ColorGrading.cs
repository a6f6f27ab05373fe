// Stands in for UnityEngine.Rendering.PostProcessing.ColorGrading: keeps its post exposure; leaves out the other settings and renders nothing.
namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class ColorGrading : PostProcessEffectSettings
	{
		public ParameterOverride<float> postExposure = new ParameterOverride<float>();
	}
}
