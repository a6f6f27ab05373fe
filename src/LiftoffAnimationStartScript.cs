/*
 * Sets the Flying bool on each listed Animator when liftoff mode switches on or off; the immediate
 * flag has no effect here.
 */
using UnityEngine;

namespace RalsaNo
{
	public class LiftoffAnimationStartScript : LiftoffEventScript
	{
		[SerializeField]
		protected Animator[] animators;

		public override void ActivateLiftoffMode()
		{
			foreach (Animator animator in animators)
			{
				animator.SetBool("Flying", true);
			}
		}

		public override void DeactivateLiftoffMode(bool immidiate)
		{
			foreach (Animator animator in animators)
			{
				animator.SetBool("Flying", false);
			}
		}
	}
}
