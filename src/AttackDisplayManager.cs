/*
 * Connects attack logic to scene visuals. For an attacker component, it finds the AttackerScript
 * on that entity's displayed object and forwards facing, attacking-mode and attack-animation
 * requests to it. It also spawns projectile effects from a computed spawn point. Lookups are
 * cached in attackerScripts, and attackerPerEntity records which attackers were cached under each
 * entity, so that all of them are dropped together when the script manager raises onEntityRemoved.
 * Create or Initialize must run before any other call, because they set the script manager, the
 * bullets parent and the removal subscription.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using Vector3 = UnityEngine.Vector3;

namespace RalsaNo
{
    public class AttackDisplayManager : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Supplies the displayed object for each map entity and is the source of onEntityRemoved,
        /// which OnDestroy unsubscribes from.
        /// </summary>
        private MapEntityScriptManager entityScriptsManager;
        private AttackSystem attackSystem;

        /// <summary>
        /// Cache from attacker component to the AttackerScript found on its entity's object, filled
        /// lazily by GeetNewAttackerScript.
        /// </summary>
        private Dictionary<MapEntityComponentAttacker, AttackerScript> attackerScripts = new Dictionary<MapEntityComponentAttacker, AttackerScript>();
        /// <summary>
        /// Reverse index used only for cleanup, so EntityRemoved can drop every cached attacker of
        /// a removed entity without scanning attackerScripts.
        /// </summary>
        private Dictionary<IDisplayedEntity, HashSet<MapEntityComponentAttacker>> attackerPerEntity = new Dictionary<IDisplayedEntity, HashSet<MapEntityComponentAttacker>>();
        private UnityEngine.Transform bulletsParent;
        
        private void OnDestroy()
        {
            if (entityScriptsManager != null)
            {
                // Unsubscribing stops the script manager from calling EntityRemoved on a destroyed
                // component.
                entityScriptsManager.onEntityRemoved -= EntityRemoved;
            }
        }
        
        public static AttackDisplayManager Create(UnityEngine.Transform parent, MapEntityScriptManager scriptsManager, AttackSystem attackSystem)
        {
            var result = new UnityEngine.GameObject("AttackDisplayManager").AddComponent<AttackDisplayManager>();
            result.transform.SetParent(parent);
            result.Initialize(scriptsManager, attackSystem);
            return result;
        }
        
        public void Initialize(MapEntityScriptManager scriptsManager, AttackSystem attackSystem)
        {
            entityScriptsManager = scriptsManager;
            this.attackSystem = attackSystem;
            // Projectile effects are parented under this separate root object rather than under
            // the attacker.
            bulletsParent = new UnityEngine.GameObject("Bullets").transform;
            scriptsManager.onEntityRemoved += EntityRemoved;
        }

        public void FaceTarget(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target)
        {
            AttackerScript attackerScript = GetAttackerScript(attacker);
            if (attackerScript == null)
                return;

            // The aim point combines the target's ground position with its target height.
            Vector3 pos = target.TargetPosition.ToVector3(target.TargetHeight);
            attackerScript.FaceTarget(pos);
            Unit unit;
            // Only units also update their simulation facing, using the vector from the unit's
            // center to the target position.
            if ((unit = attacker.MapEntity as Unit) != null)
            {
                unit.SetFacing(target.TargetPosition - unit.CenterPosition, 180);
            }
        }

        public void SetAttackingMode(MapEntityComponentAttacker attacker, bool val)
        {
            AttackerScript attackerScript = GetAttackerScript(attacker);
            if (attackerScript == null)
                return;

            attackerScript.SetAttackingMode(val);
        }

        public void PerformAttack(MapEntityComponentAttacker attacker, Action createProjectileCallback)
        {
            AttackerScript attackerScript = GetAttackerScript(attacker);
            if (attackerScript == null)
                return;

            // The callback is handed to the script rather than run here, together with the
            // attacker's animation speed.
            attackerScript.PerformAttack(createProjectileCallback, attacker.AnimationSpeed);
        }

        public void CreateProjectile(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target, Action<MapEntityComponentAttackable> onHit)
        {
            // The effect starts at GetBulletPosition and passes onHit through unchanged.
            UnitAttackScriptEffectOnly.CreateAttackEffect(attacker, target, GetBulletPosition(attacker), bulletsParent, onHit);
        }

        protected void EntityRemoved(IDisplayedEntity entity)
        {
            // Entities whose attacker script was never resolved have no entry, so removing them
            // does nothing here.
            if (attackerPerEntity.ContainsKey(entity))
            {
                foreach (MapEntityComponentAttacker attacker in attackerPerEntity[entity])
                {
                    attackerScripts.Remove(attacker);
                }

                attackerPerEntity.Remove(entity);
            }
        }

        public AttackerScript GetAttackerScript(MapEntityComponentAttacker attacker)
        {
            // When nothing usable is cached the lookup is redone, so an entity whose script was
            // not found is retried on every call.
            AttackerScript attackerScript = attackerScripts.GetOrDefault(attacker);
            if (attackerScript == null)
            {
                attackerScript = GeetNewAttackerScript(attacker);
            }

            return attackerScript;
        }

        protected AttackerScript GeetNewAttackerScript(MapEntityComponentAttacker attacker)
        {
            // A null here is not cached, so a later call retries once the entity has a displayed
            // object.
            IMapEntityScript entityScript = entityScriptsManager.GetMapEntityScript(attacker.MapEntity);
            if (entityScript == null)
            {
                return null;
            }

            AttackerScript attackerScript = entityScript.MonoBehaviour.GetComponent<AttackerScript>();
            if (attackerScript == null)
            {
                // The failure is logged, not thrown, and callers treat a null script as "skip the
                // visual".
                UnityEngine.Debug.LogException(new LoggedException($"Couldn't find attacker script in object {entityScript.MonoBehaviour.name}"));
                return null;
            }

            attackerScripts[attacker] = attackerScript;
            // GetOrAddNew creates the per-entity set the first time an attacker of that entity is
            // cached.
            attackerPerEntity.GetOrAddNew(attacker.MapEntity).Add(attacker);
            return attackerScript;
        }

        protected Vector3 GetBulletPosition(MapEntityComponentAttacker attacker)
        {
            // The projectile offset is rotated by the entity's Euler angles so it stays fixed
            // relative to the entity's orientation; for example, an offset (0,0,1) on an entity
            // turned 90 degrees about Y becomes (1,0,0).
            Vector3 offset = UnityEngine.Quaternion.Euler(attacker.MapEntity.EulerAngles) * attacker.ProjectileOffset;
            AttackerScript attackerScript = GetAttackerScript(attacker);
            if (attackerScript == null || attackerScript.projectileSpawnPos == null)
            {
                // Fallback when there is no script or no spawn transform: the entity's center in
                // 3D plus the rotated offset.
                return attacker.MapEntity.CenterPosition.ToVector3() + offset;
            }

            return attackerScript.projectileSpawnPos.position + offset;
        }
    }
}
