// Stands in for UnityEngine.Rendering.PostProcessing.PostProcessVolume: keeps its shared and own profile; leaves out blending, weight and shapes.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class PostProcessVolume : MonoBehaviour
	{
		PostProcessProfile ownProfile;

		/// <summary>The profile asset the volume was set up with.</summary>
		public PostProcessProfile sharedProfile;

		/// <summary>The volume's own profile: set directly, or made on first use with the shared profile's effects.</summary>
		public PostProcessProfile profile
		{
			get => ownProfile ??= new PostProcessProfile { settings = new List<PostProcessEffectSettings>(sharedProfile?.settings ?? new List<PostProcessEffectSettings>()) };
			set => ownProfile = value;
		}
	}
}
