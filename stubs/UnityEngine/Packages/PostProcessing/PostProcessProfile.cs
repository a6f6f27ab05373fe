// Stands in for UnityEngine.Rendering.PostProcessing.PostProcessProfile, the list of effects of a volume; leaves out removing effects and dirty tracking.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class PostProcessProfile : Object
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		/// <summary>The profile's effect of type T; a profile loaded without data gets the effect added with its defaults, as an authored profile would hold it.</summary>
		public T GetSetting<T>() where T : PostProcessEffectSettings, new()
		{
			var setting = settings.OfType<T>().FirstOrDefault();
			if (setting is null)
			{
				setting = new T();
				settings.Add(setting);
			}
			return setting;
		}
	}
}
