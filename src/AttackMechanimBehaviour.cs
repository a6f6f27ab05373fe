/*
 * Resets animator playback speed to normal when the attached state exits.
 */
using UnityEngine;

namespace RalsaNo
{
    public class AttackMechanimBehaviour : StateMachineBehaviour
    {
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.speed = 1;
        }
    }
}
