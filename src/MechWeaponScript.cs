/*
 * Attack visuals for a mech. It drives the unit animator's attack trigger and attack-ready flag,
 * plus an optional local animator and effect prefab. Initialize must be called first with the
 * animator, the callback relay and the facing transform. When animation is enabled, projectile
 * creation is deferred by handing the callback to the AttackCallbackScript; otherwise the
 * projectile is created at once.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MechWeaponScript : AttackerScript
    {
        public void Initialize(Animator unitAnimator, AttackCallbackScript attackCallbackScript, UnityEngine.Transform attackFacingTransform)
        {
            this.unitAnimator = unitAnimator;
            this.attackCallbackScript = attackCallbackScript;
            this.attackFacingTransform = attackFacingTransform;
        }

        public void SetAttackReadyParam(bool val)
        {
            // The base mode is always updated, but the animator flag is set only when a parameter
            // name is configured.
            base.SetAttackingMode(val);
            if (!string.IsNullOrEmpty(attackReadyAnimParam))
            {
                unitAnimator.SetBool(attackReadyAnimParam, val);
            }
        }

        public void TriggerLocalAttackAnimation(WorldPosition facing)
        {
            if (localAttackAnimator != null)
            {
                //This assumes the same layers on both, which happens to work
                localAttackAnimator.SetTrigger("Attack");
            }

            if (localEffectPrefab != null && localEffectPlaceholder != null)
            {
                var go = Utils.InstantiateChild(localEffectPrefab, localEffectPlaceholder);
                // The spawned effect is turned to point along the given facing.
                go.transform.forward = facing.ToVector3();
            }
        }

        protected override void TriggerAttackAnimation(float animSpeed)
        {
            if (unitAnimator == null)
            {
                // Before Initialize supplies an animator, this returns without animating or
                // invoking the projectile callback.
                return;
            }

            if (tempShouldAnimate)
            {
                unitAnimator.SetTrigger(mechAttackAnimationTrigger);
                // The callback is handed to the relay script instead of being run here, so
                // projectile creation waits on that script.
                attackCallbackScript.createProjectileCallback = createProjectileCallback;
            }
            else
            {
                createProjectileCallback();
            }
        }


        [SerializeField]
        protected string mechAttackAnimationTrigger;
        [SerializeField]
        protected string attackReadyAnimParam;
        
        [SerializeField]
        protected bool tempShouldAnimate;
        [SerializeField]
        protected Animator localAttackAnimator;
        [SerializeField]
        protected GameObject localEffectPrefab;
        [SerializeField]
        protected UnityEngine.Transform localEffectPlaceholder;

        protected Animator unitAnimator;
        protected AttackCallbackScript attackCallbackScript;
    }
}
