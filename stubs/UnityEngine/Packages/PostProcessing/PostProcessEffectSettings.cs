// Stands in for UnityEngine.Rendering.PostProcessing.PostProcessEffectSettings, the base of the effects of a profile: the enabled switch; renders nothing.
namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessEffectSettings : Object
	{
		public ParameterOverride<bool> enabled = new ParameterOverride<bool>();
	}
}
