/*
 * Unit attacker for the golem, which shows a projectile held in its hand during the attack
 * animation.
 */
using UnityEngine;

namespace RalsaNo
{
	public class GolemAttackerScript : UnitAttackerScript
	{
		[SerializeField]
		protected GameObject projectileInHand;

		protected override void TriggerAttackAnimation(float attackAnimSpeed)
		{
			base.TriggerAttackAnimation(attackAnimSpeed);
			// This replaces the relay set by the base call, so the animation event runs
			// CreateProjectile, which hides the held projectile before firing the stored callback.
			attackCallbackScript.createProjectileCallback = CreateProjectile;

			if (projectileInHand != null)
			{
				projectileInHand.SetActive(true);
			}
		}

		protected void CreateProjectile()
		{
			if (projectileInHand != null)
			{
				projectileInHand?.SetActive(false);
			}

			createProjectileCallback?.Invoke();
		}
	}
}
