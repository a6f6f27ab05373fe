/*
 * Attaches a set of stat modifiers and status effect types to a map entity, read once from the
 * component config, and exposes them. The nested config class also writes their descriptions for
 * the display builder.
 */
using System.Collections.Generic;

namespace RalsaNo
{
    public class MapEntityComponentModifiers : TypedMapEntityComponent
    {
        protected ComponentConfigData config;

        protected State.MapEntityComponentModifiersState State => (State.MapEntityComponentModifiersState)state;

        public ModifierSet Modifiers => config.modifiers;

        public HashSet<StatusEffectType> StatusEffects => config.statusEffects;

        public MapEntityComponentModifiers(State.MapEntityComponentModifiersState state, MapEntity entity) : base(state, entity)
        {
            config = new ComponentConfigData(ComponentConfig);
        }

        public class ComponentConfigData : Infrastructure.ComponentConfigDataBase
        {
            public ModifierSet modifiers { get; protected set; }

            public HashSet<StatusEffectType> statusEffects { get; protected set; }

            public ComponentConfigData(Infrastructure.ConfigEntity config)
            {
                // Modifiers are built from this config under its own config path.
                modifiers = ModifierSet.CreateFromParentConfig(config, config.ConfigPath, true);
                statusEffects = Infrastructure.ConfigUtils.ParseSetType<StatusEffectType>(config, "status-effects", false);
            }
            
            public override void AddDisplayBuilderData(List<Infrastructure.DisplayBuilderWidgetData> displayData)
            {
                Infrastructure.MyStringBuilder displayBuilder = new Infrastructure.MyStringBuilder();
                // The modifier description is added as its own paragraph only when a modifier set
                // exists; each status effect then gets one line with its full description.
                if (modifiers != null)
                {
                    displayBuilder.AddTextNextParagraph(modifiers.Desc);
                }

                foreach (StatusEffectType statusEffect in statusEffects)
                {
                    displayBuilder.AddTextNextLine(statusEffect.FullDescription);
                }

                Infrastructure.DisplayBuilderExtentions.AddText(displayData, displayBuilder.ToString());
            }
        }
    }
}
