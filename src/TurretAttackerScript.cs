/*
 * Turret attacker that aims a separate arrow at its target and hides the arrow for arrowHideTime
 * after each shot. Each attack resets the hide timer and starts at most one restore coroutine,
 * which counts down by the simulation frame time and then shows the arrow again.
 */
using System.Collections;
using UnityEngine;

namespace RalsaNo
{
	public class TurretAttackerScript : AttackerScript
	{
		[SerializeField]
		protected GameObject turretArrow;
		protected float arrowHideRemaining;
		//! Time turret arrow will remain hidden after attack
		[SerializeField]
		protected float arrowHideTime = 1;
		protected Coroutine restoreArrow;
		//! Arrow direction in editor
		protected Vector3 originalArrowDirection;

		protected void Awake()
		{
			// The arrow's rotation as set in the editor is captured once, then put back when
			// attacking stops and at each shot.
			originalArrowDirection = turretArrow.transform.localEulerAngles;
		}

		public override void SetAttackingMode(bool val)
		{
			if (!val)
			{
				turretArrow.transform.localEulerAngles = originalArrowDirection;
			}
			base.SetAttackingMode(val);
		}

		public override void FaceTarget(Vector3 target)
		{
			// Look at the target
			base.FaceTarget(target);
			// The arrow aims in full 3D, while the base facing may flatten the height difference.
			turretArrow.transform.forward = target - turretArrow.transform.position;
		}

		protected override void TriggerAttackAnimation(float attackAnimSpeed)
		{
			turretArrow.SetActive(false);
			arrowHideRemaining = arrowHideTime;
			//Plant it firmy - refire in case its still rotating
			turretArrow.transform.localEulerAngles = originalArrowDirection;
			// A later attack during the countdown only resets arrowHideRemaining, which makes the
			// hide last longer.
			if (restoreArrow == null)
			{
				restoreArrow = StartCoroutine(RestoreArrowCoroutine());
			}

			base.TriggerAttackAnimation(attackAnimSpeed);
		}

		protected IEnumerator RestoreArrowCoroutine()
		{
			while (arrowHideRemaining > 0)
			{
				yield return null;
				arrowHideRemaining -= TimeManager.SimulationFrameTime;
			}
			turretArrow.SetActive(true);
			restoreArrow = null;

		}
	}
}
