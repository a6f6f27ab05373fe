using UnityEngine;

namespace RalsaNo
{
	public class ParticleCallbackScript : MonoBehaviour
	{
		[SerializeField]
		private ParticleSystem[] particles = new ParticleSystem[0];

		public void ActivateParticles()
		{
			foreach (ParticleSystem system in particles)
			{
				// Reset system to a clear state as we might be in Animator rewind
				system.Stop();
				system.Clear();
				// Reset time to tick from zero
				system.time = 0;
				// Reatart emmision
				system.Play(true);
			}
		}
	}
}
