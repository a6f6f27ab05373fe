/*
 * Loads a status effect: its icon, modifier set, visual prefab, looping sound, and attack effects
 * built from the "attack-effects" child entries. GenerateFullDescription joins the description,
 * the modifier text and each attack effect's text into one block, with blank paragraphs between
 * them.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class StatusEffectType : TypeBase, IHasIcon
    {
        public Sprite Icon { get; private set; }
        public bool Hidden { get; protected set; }
        public ModifierSet Modifiers { get; protected set; }
        public string EffectPrefab { get; protected set; }
        public string OngoingSound { get; protected set; }
        public List<AttackEffectBase> AtackEffects { get; protected set; }

        protected override string TypeConfigKey => "statuseffects";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            Hidden = configEntity.GetValueOrDefault("hidden", false);
            // Falls back to "statuseffect_missingimage" when the named sprite is absent, and
            // passes the Hidden flag along.
            Icon = Utils.GetSpriteWithFallback("Sprites/Abilities",
                configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "statuseffect_" + Key), "statuseffect_missingimage", null, Hidden);
            Modifiers = ModifierSet.CreateFromParentConfig(configEntity, "statuseffect-" + Key);
            EffectPrefab = configEntity.GetValueOrDefault<string>("effect-prefab");
            OngoingSound = configEntity.GetValueOrDefault<string>("ongoing-sound");

            // The list is created even when config has no "attack-effects", so
            // GenerateFullDescription can loop over it without a null check.
            AtackEffects = new List<AttackEffectBase>();
            if (configEntity.HasChild("attack-effects"))
            {
                // Each child entity becomes one attack effect, in the order it is enumerated.
                var atkEffectConfigs = configEntity.GetChild("attack-effects").GetChildEntities();
                foreach (var atkEffectConfig in atkEffectConfigs)
                    AtackEffects.Add(AttackEffectBase.CreateFromConfig(atkEffectConfig));
            }
        }

        public override string GenerateFullDescription()
        {
            var sb = new MyStringBuilder();
            sb.AddTextNextParagraph(Description);
            // Empty paragraphs act as spacers; the second one is added even when Modifiers is
            // null.
            sb.AddTextNextParagraph("");

            if (Modifiers != null)
                sb.AddTextNextParagraph(Modifiers.Desc);
            sb.AddTextNextParagraph("");
            foreach (var effect in AtackEffects)
                sb.AddTextNextLine(effect.GetDescriptionText());
            return sb.ToString();
        }
    }
}
