using UnityEngine;

namespace RalsaNo
{
	public class UnitAttackerScript : AttackerScript
	{
		[SerializeField]
		protected Animator unitAnimator;
		[SerializeField]
		protected AttackCallbackScript attackCallbackScript;

		public override void SetAttackingMode(bool val)
		{
			base.SetAttackingMode(val);
			unitAnimator.SetBool("Attacking", val);

			if (!val)
			{
				// When attack animation is speed up, it needs to be reset after attacking stops
				unitAnimator.speed = 1f;
			}
		}

		protected override void TriggerAttackAnimation(float attackAnimSpeed)
		{
			// A hidden unit's animator would never reach the action frame, so the projectile is
			// fired straight away.
			if (!gameObject.activeInHierarchy)   // We may get a request for an attack when a unit is hidden (without attacking mode)
			{
				createProjectileCallback?.Invoke();
				return;
			}

			unitAnimator.SetTrigger("AttackTrigger");
			attackCallbackScript.createProjectileCallback = createProjectileCallback;
			// The callback is stored before the speed is set, and fires from the animation event.
			unitAnimator.speed = attackAnimSpeed;
		}
	}
}
