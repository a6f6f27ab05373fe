using UnityEngine;

namespace RalsaNo
{
	public class AnimationActivateParticleCallbackScript : MonoBehaviour
	{
		public ParticleSystem[] partcileSystems;

		public void ActivateParticles()
		{
			foreach (ParticleSystem partcileSystem in partcileSystems)
			{
				// Reset state as we might be rewinding
				partcileSystem.Clear();
				partcileSystem.Play();
			}
		}
	}
}
