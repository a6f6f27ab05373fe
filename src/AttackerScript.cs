using System;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Base attacker with no animation: the projectile callback fires immediately. Subclasses can
	/// delay it.
	/// </summary>
	public class AttackerScript : MonoBehaviour
	{
		[SerializeField]
		protected bool zeroY = true;

		/// <summary>
		/// Used to rotate transform when attacking. Keep in mind that unit model can be somewhere completely different. Use your own code if that is the case.
		/// </summary>
		[SerializeField]
		protected Transform attackFacingTransform;

		/// <summary>
		/// Use when direction is flipped, i.e. units are supposed to face the other way from a target.
		/// </summary>
		[SerializeField]
		protected bool invertFacing = false;

		//! Used for turrets and similar (projectile world/5 height - bottom of the turret)
		public Transform projectileSpawnPos;

		//! Will be fired after attack animation action frame
		public Action createProjectileCallback;

		public virtual void FaceTarget(Vector3 target)
		{
			// Keeps the facing horizontal by ignoring any height difference to the target.
			if (zeroY)
			{
				target.y = attackFacingTransform.position.y;
			}
			// A target at the same position gives a zero vector for forward.
			attackFacingTransform.forward = (invertFacing ? -1 : 1) * (target - attackFacingTransform.position);
		}

		public virtual void PerformAttack(Action createProjectileCallback, float attackAnimSpeed = 1f)
		{
			this.createProjectileCallback = createProjectileCallback;
			TriggerAttackAnimation(attackAnimSpeed);
		}

		public virtual void SetAttackingMode(bool val)
		{
		}

		protected virtual void TriggerAttackAnimation(float attackAnimSpeed)
		{
			createProjectileCallback?.Invoke();
		}
	}
}
