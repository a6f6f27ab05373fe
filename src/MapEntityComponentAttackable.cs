/*
 * Lets a map entity receive damage, using attack-tag matching, target data and hit and destroy
 * feedback read once from the component config. TakeDamage is the central path. It filters out
 * already-destroyed, health-less and in-air cases, lowers the entity's health and spawns hit
 * feedback. When health reaches near zero it plays death effects, removes the entity from the map
 * and hands out loot. The tag checks let attackers decide whether this entity can be targeted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapEntityComponentAttackable : TypedMapEntityComponent
    {
        protected ComponentConfigData configData;

        /// <summary>
        /// Set once TakeDamage removes the entity, so every later call returns false and death
        /// effects, removal and loot are not repeated for hits that arrive after the kill.
        /// </summary>
        private bool isDestroyedThisFrame;

        public MapEntityComponentHealth MyHealth => MapEntity.HealthComponent;

        public float TargetHeight => 0.6f;
        
        public WorldPosition TargetPosition => MapEntity.CenterPosition;

        public HashSet<string> AttackTags => configData.attackTags;

        public HashSet<string> TargetTypeTags => configData.targetTypeTags;

        public string HitSoundEffect => configData.hitSound;

        public string DestroyedSoundEffect => configData.destroyedSound;

        public string HitEffectPrefab => configData.hitEffectPrefab;

        public bool IsWarnOnAttack => configData.warnOnAttack;

        public bool IsWarnOnAttackWall => configData.warnOnAttackWall;

        public MapEntityComponentAttackable(MapEntityComponentAttackableState state, MapEntity entity) : base(state, entity)
        {
            configData = new ComponentConfigData(ComponentConfig);
        }


        public override void InitAfterCaching()
        {
            base.InitAfterCaching();
        }
        
        /// <summary>
        /// Returns true at the first given tag found in AttackTags; an empty sequence returns
        /// false.
        /// </summary>
        public bool IsAttackableAnyTag(IEnumerable<string> tags)
        {
            foreach (string t in tags)
            {
                if (IsAttackableTag(t))
                {
                    return true;
                }
            }
            return false;
        }
        
        public bool IsAttackableTag(string tag)
        {
            return AttackTags.Contains(tag);
        }

        /// <summary>
        /// Returns true only for the call that destroys the entity; hits that are ignored or not
        /// lethal return false. dropChanceMul is passed on to the loot roll on a kill.
        /// </summary>
        public bool TakeDamage(float dmg, WorldPosition attackerPos, float dropChanceMul = 1f)
        {
            if (isDestroyedThisFrame)
            {
                return false;
            }

            if (MyHealth == null)
            {
                return false;
            }

            // While the map's takeoff manager reports being in the air, the hit only plays its
            // sound and deals no damage.
            if (MapEntity.MapInstance.TakeoffManager.IsInAir)
            {
                AudioManager.PlayClipAtPoint(HitSoundEffect, MapEntity.CenterPosition);
                return false;
            }


            // The config default is -1, so only a positive constant-damage value replaces the
            // incoming amount; for example, constant-damage 5 makes a 40 damage hit deal 5.
            if (configData.constantDamage > 0)
            {
                dmg = configData.constantDamage;
            }
            
            MyHealth.ChangeHealth(-dmg);

            // The effect needs both a named prefab and an attacker position. It is placed at the
            // entity center at floor height and turned to face from the entity toward the
            // attacker.
            GameObject hitEffectPrefab = string.IsNullOrEmpty(HitEffectPrefab) ? null : ResourceLoader<GameObject>.GetResource("Prefabs/Effects", HitEffectPrefab);
            if (attackerPos != null && hitEffectPrefab != null)
            {
                GameObject inst = MonoBehaviour.Instantiate(hitEffectPrefab,
                    MapEntity.CenterPosition.ToVector3(Map.FloorHeightManager.GetHeightWithExtras(MapEntity.CenterPosition.ToGridPosition())),
                    Quaternion.identity);
                inst.transform.forward = (attackerPos - MapEntity.CenterPosition).ToVector3();
            }

            AudioManager.PlayClipAtPoint(HitSoundEffect, MapEntity.CenterPosition);
            // The number shown is the rounded damage actually applied, so 12.4 shows 12.
            DamageDisplayNumberScript.CreateObject(MapEntity.CenterPosition, Mathf.RoundToInt(dmg));

            // Health is compared against 0.01 rather than zero, so float remainders left by
            // ChangeHealth still count as destroyed; this is an absolute amount, not a percent.
            if (MyHealth.Health <= 0.01f)
            {
                TypedMapEntity entity = MapEntity;
                if (entity != null)
                {
                    if (!string.IsNullOrEmpty(entity.MapEntityType.DeathPrefab))
                    {
                        GameObject deathPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Effects", entity.MapEntityType.DeathPrefab);
                        MonoBehaviour.Instantiate(deathPrefab,
                            entity.CenterPosition.ToVector3(
                                entity.MapInstance.FloorHeightManager.GetHeightWithExtras(entity.CenterPosition
                                    .ToGridPosition())),
                            Quaternion.identity);
                    }

                    // Debris is only made for map objects whose type enables it.
                    if (MapEntity is MapObject mo && mo.Type.HasDebris)
                    {
                        MapObjectComponentPlayerDebris.CreateDebrisForDestroyedObject(mo);
                    }
                }

                // The flag is set right after removal; the destroyed sound and the loot still read
                // the entity and its center position after it has left the map.
                Map.RemoveMapEntity(MapEntity);
                isDestroyedThisFrame = true;

                
                AudioManager.PlayClipAtPoint(DestroyedSoundEffect, MapEntity.CenterPosition);

                GameUtils.GiveLootOnKill(MapEntity, dropChanceMul);
                return true;
            }

            return false;
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public HashSet<string> attackTags;
            public string hitSound;
            public string destroyedSound;
            public float constantDamage;
            public string hitEffectPrefab;
            public bool warnOnAttack;
            public bool warnOnAttackWall;
            public HashSet<string> targetTypeTags;

            public ComponentConfigData(ConfigEntity config)
            {
                // attackTags comes from the tags key and targetTypeTags from target-types;
                // hit-sound and hit-effect have non-empty defaults, while destroyed-sound has
                // none.
                attackTags = ConfigUtils.ParseSet(config, "tags");
                hitSound = config.GetValueOrDefault<string>("hit-sound", "melee_hit");
                destroyedSound = config.GetValueOrDefault<string>("destroyed-sound");
                constantDamage = config.GetValueOrDefault<float>("constant-damage", -1);
                hitEffectPrefab = config.GetValueOrDefault("hit-effect", "EffectPlayerGothitPrefab");
                warnOnAttack = config.GetValueOrDefault<bool>("warn-on-attack");
                warnOnAttackWall = config.GetValueOrDefault<bool>("warn-on-attack-wall");
                targetTypeTags = ConfigUtils.ParseSet(config, "target-types");
            }
        }
    }
}
