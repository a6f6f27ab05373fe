using Infrastructure;
using System.Collections;
using UnityEngine;

namespace RalsaNo
{
	public class LiftoffActivateScript : LiftoffEventScript
	{
		[SerializeField]
		protected GameObject[] activateAtLiftoff;
		[SerializeField]
		protected ParticleSystem[] particles;
		[SerializeField]
		private float particleDisableDelay = 30f;

		private int liftoffCount;

		public override void ActivateLiftoffMode()
		{
			liftoffCount++;
			foreach (GameObject obj in activateAtLiftoff)
			{
				obj.SetActive(true);
			}
			foreach (ParticleSystem system in particles)
			{
				system.gameObject.SetActive(true);
				// Re-enables emission that a non-immediate deactivate turned off.
				system.enableEmission = true;
				system.Play();
			}
		}

		public override void DeactivateLiftoffMode(bool immediate)
		{
			foreach (GameObject obj in activateAtLiftoff)
			{
				obj.SetActive(false);
			}
			foreach (ParticleSystem system in particles)
			{
				if (immediate)
				{
					system.gameObject.SetActive(false);
				}
				else
				{
					// Stop particles when flights end
					system.Stop();
					// Stop is ignored if particles are disabled
					system.Stop(true);
					// Disable the emmission (since the particle systems length is low, its still visible)
					system.enableEmission = false;
					// Disable game object after certain delay to actually stop this particle system
					CoroutineRunner.Instance.StartCoroutine(DeactivateParticleSystem(system.gameObject, particleDisableDelay));
				}
			}
		}

		private IEnumerator DeactivateParticleSystem(GameObject obj, float delay)
		{
			int startCount = liftoffCount;
			yield return new WaitForSeconds(delay);
			if (startCount == liftoffCount)
			{
				obj.SetActive(false);
			}
		}
	}
}
