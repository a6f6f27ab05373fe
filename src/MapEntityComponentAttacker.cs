/*
 * Gives a map entity the ability to attack, reading damage, range, cooldown, projectile and effect
 * settings from config and exposing them with stat modifiers applied. IsValidAttackable matches
 * this attacker's tags against a target's attackable tags. The cooldown is tracked as a
 * next-attack game time in the component state. GetAttackEffects merges the configured effects
 * with the entity's status effects for a target. A stats widget shows the modified values, while
 * the nested config class formats the same text from raw config values for type-level display.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;
using RalsaNo.State;


namespace RalsaNo
{
    public class MapEntityComponentAttacker : TypedMapEntityComponent, ISelectedWidget, IAttacker
    {
        protected ComponentConfigData config;

        public HashSet<string> AttackTags => config.attackTags;

        /// <summary>
        /// Damage and Range are recomputed on each read through the stat modifier manager, so
        /// modifier changes show up at once without replacing the config.
        /// </summary>
        public float Damage => StatModifiersManager.Instance.ApplyModifiers(config.damage, MapEntity, "dmg", MapEntity.MapEntityType.ModifierSpecifiers);

        public HashSet<string> ModifierSpecifiers => MapEntity.MapEntityType.ModifierSpecifiers;

        public float DamageVariation => config.dmgVariation;

        public float Range => StatModifiersManager.Instance.ApplyModifiers(config.range, MapEntity, "attackrange", MapEntity.MapEntityType.ModifierSpecifiers);

        /// <summary>
        /// Ready when the stored next-attack time is at or before the current game time.
        /// </summary>
        public bool IsCooldownComplete => State.nextAttack <= SystemsManager.Instance.TimeManager.GameTime;

        public string ProjectilePrefab => config.projectilePrefab;

        public string ShootSoundEffect => config.shootSound;

        public string HitSoundEffect => config.hitSound;

        public Vector3 ProjectileOffset => config.projectilePosition;

        /// <summary>
        /// The attackrate modifier is applied to a base of 1 and divides the configured cooldown,
        /// so a higher rate shortens it: cooldown 2 with a modified rate of 1.25 gives 1.6 seconds.
        /// </summary>
        public float Cooldown => config.cooldown / StatModifiersManager.Instance.ApplyModifiers(1, MapEntity, "attackrate", MapEntity.MapEntityType.ModifierSpecifiers);

        public float AnimationTime => config.animTime;

        public float AnimationSpeed => config.animSpeed;

        public Dictionary<string, float> TargetTypeDmgModifiers => config.targetTypeDmgModifiers;

        public WorldPosition AttackerPosition => MapEntity.CenterPosition;

        public float OrderValue => 1f;

        protected MapEntityComponentAttackerState State => (MapEntityComponentAttackerState)state;

        public MapEntityComponentAttacker(MapEntityComponentAttackerState state, MapEntity entity) : base(state, entity)
        {
            config = new ComponentConfigData(ComponentConfig);
        }

        /// <summary>
        /// An entity never counts as a valid target for itself. Otherwise one attacker tag found
        /// among the target's attack tags is enough, and an empty tag set matches nothing.
        /// </summary>
        public bool IsValidAttackable(MapEntityComponentAttackable attackable)
        {
            if (attackable.MapEntity == MapEntity)
            {
                return false;
            }

            foreach (string t in AttackTags)
            {
                if (attackable.IsAttackableTag(t))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Cooldown is read at reset time, so a later modifier change does not move an already
        /// scheduled next attack.
        /// </summary>
        public void ResetCooldown()
        {
            State.nextAttack = SystemsManager.Instance.TimeManager.GameTime + Cooldown;
        }

        /// <summary>
        /// Swaps the whole config and records the new config path in the component state. Values
        /// derived on read, such as Damage and Cooldown, pick up the new config at their next read.
        /// </summary>
        public void ReplaceData(ConfigEntity newConfig)
        {
            ComponentConfigData newData = new ComponentConfigData(newConfig);
            config = newData;
            State.configPath = newConfig.ConfigPath;
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetStatsDisplay.Create(TextUtils.GetText("widgets.attacker.title"), null, GetStatsText);
        }
        
        /// <summary>
        /// Status effects the entity supplies for this target are appended after the configured
        /// effects; when the entity returns null, only the configured set is returned.
        /// </summary>
        public IEnumerable<AttackEffectBase> GetAttackEffects(MapEntityComponentAttackable target)
        {
            IEnumerable<AttackEffectBase> statusEffects = MapEntity.GetAttackStatusEffects(target);
            return statusEffects == null ? config.attackEffects : config.attackEffects.Concat(statusEffects);
        }

        protected string GetStatsText()
        {
            // Passes the modified Damage, Range and Cooldown, unlike AddDisplayBuilderData, which
            // shows the raw config values.
            return ComponentConfigData.GetStatsText(Damage, DamageVariation, Range, Cooldown, config.attackEffects, TargetTypeDmgModifiers);
        }

        public static string GetTargetTypeModifierText(string targetType, float modifier)
        {
            return TextUtils.GetText("stats.damage-vs", TextUtils.GetText("target-type." + targetType), GameUtils.GetPlusMinusTextPercent(modifier, true));
        }

        public class ComponentConfigData : ComponentConfigDataBase, IHasRangeDisplay
        {
            public HashSet<string> attackTags;
            public float damage;
            public float dmgVariation;
            public float range;
            public Vector3 projectilePosition;
            public float cooldown;
            public float animTime;
            public float animSpeed;
            public string projectilePrefab;
            public string shootSound;
            public string hitSound;

            public HashSet<AttackEffectBase> attackEffects;
            public Dictionary<string, float> targetTypeDmgModifiers;

            public float RangeDisplay => range;

            public ComponentConfigData(ConfigEntity config)
            {
                attackTags = ConfigUtils.ParseSet(config, ConfigConstants.PropertyTags);
                // cooldown and range use GetValue with no default, unlike the other keys;
                // dmg-variation defaults to 0.2 and animspeed to 1.
                cooldown = config.GetValue<float>(ConfigConstants.PropertyCooldown);
                animTime = config.GetValueOrDefault<float>("animtime");
                animSpeed = config.GetValueOrDefault<float>("animspeed", 1f);
                damage = ConfigUtils.ParseMultiNumber(config, ConfigConstants.PropertyDamage);
                dmgVariation = config.GetValueOrDefault<float>("dmg-variation", 0.2f);
                range = config.GetValue<float>(ConfigConstants.PropertyRange);
                projectilePosition = config.GetValueOrDefault<Vector3>(ConfigConstants.ProjectilePosition);
                projectilePrefab = config.GetValueOrDefault<string>(ConfigConstants.ProjectilePrefab);
                shootSound = config.GetValueOrDefault<string>("shoot-sound");
                hitSound = config.GetValueOrDefault<string>("hit-sound");
                targetTypeDmgModifiers = ConfigUtils.ParseDictionary<float>(config, "target-type-dmg");

                // The set starts empty, so entities without an attack-effects child still iterate
                // without trouble; each child entity becomes one effect, and being a set, equal
                // effects collapse into one.
                attackEffects = new HashSet<AttackEffectBase>();
                if (config.HasChild("attack-effects"))
                {
                    foreach (ConfigEntity c in config.GetChild("attack-effects").GetChildEntities())
                    {
                        attackEffects.Add(AttackEffectBase.CreateFromConfig(c));
                    }
                }
            }

            public override void AddDisplayBuilderData(List<DisplayBuilderWidgetData> displayData)
            {
                displayData.AddSubtitle(TextUtils.GetText("widgets.attacker.title"));
                string desc = GetStatsText(damage, dmgVariation, range, cooldown, attackEffects, targetTypeDmgModifiers);
                displayData.AddText(desc);
            }

            public static string GetStatsText(float damage, float dmgVariation, float range, float cooldown,
                HashSet<AttackEffectBase> attackEffects, Dictionary<string, float> targetTypeDmgModifiers)
            {
                // Min and max damage come from GameUtils.GetDamageMinMax using the variation.
                GameUtils.GetDamageMinMax(damage, dmgVariation, out float min, out float max);

                MyStringBuilder displayBuilder = new MyStringBuilder();
                displayBuilder.AddTextNextLine(TextUtils.GetText("stats.range", range));
                displayBuilder.AddTextNextLine(TextUtils.GetText("stats.damage", string.Format("{0} - {1}", min.ToString("0.#"), max.ToString("0.#"))));
                // Attack rate is 1 / cooldown and DPS is damage / cooldown, using the base damage
                // rather than the min or max: damage 10 with cooldown 2 shows 0.5 attacks and 5
                // DPS.
                displayBuilder.AddTextNextLine(TextUtils.GetText("stats.attackrate", (1 / cooldown).ToString("0.#")));
                displayBuilder.AddTextNextLine(TextUtils.GetText("stats.dps", (damage / cooldown).ToString("0.#")));
                // An empty paragraph separates the base stats from the effect and target-type
                // lines that follow.
                displayBuilder.AddTextNextParagraph("");
                foreach (AttackEffectBase e in attackEffects)
                {
                    displayBuilder.AddTextNextLine(e.GetDescriptionText());
                }

                // Each target type modifier becomes its own damage-versus line.
                foreach (var kv in targetTypeDmgModifiers)
                {
                    displayBuilder.AddTextNextLine(GetTargetTypeModifierText(kv.Key, kv.Value));
                }

                return displayBuilder.ToString();
            }
        }
    }
}
