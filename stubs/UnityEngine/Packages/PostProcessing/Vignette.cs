// Stands in for UnityEngine.Rendering.PostProcessing.Vignette, an effect of a profile with only the enabled switch; renders nothing.
namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class Vignette : PostProcessEffectSettings
	{
	}
}
