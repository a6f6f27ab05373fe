/*
 * Defines an active ability loaded from the "abilities" config. LoadFromConfig reads visibility, a
 * level taken from the key's last character, icons, cooldown, an optional charging effect and a
 * player action created by reflection. The description methods then combine the base text with the
 * action's text and the optional charge and cooldown texts. CanUseNow defers entirely to that
 * action.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class ActiveAbilityType : UnlockRequiringType, IIconTextSlabData, IHasLevelIcon
    {
        public string CooldownKey { get; protected set; }
        public float CooldownTime { get; protected set; }
        public bool Hidden { get; protected set; }
        public PlayerActionBase Action { get; protected set; }
        public AbilityChargeEffect ChargeEffect { get; protected set; }
        public HashSet<string> ModifierSpecifiers { get; protected set; }
        public int Level { get; protected set; }
        public UnityEngine.Sprite LevelIcon { get; protected set; }

        protected override string TypeConfigKey => "abilities";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            Hidden = configEntity.GetValueOrDefault<bool>("hidden", defaultValue: false);
            // Drops the last character of Key, whatever it is, so Key must be non-empty; for
            // "dash2" this gives "dash", which is used below as the icon fallback name.
            var noLevelKey = Key.Substring(0, Key.Length-1);
            // Only the final character is parsed, so "dash2" gives Level 2, "dash12" also gives 2,
            // and a key ending in a letter gives 0.
            if(!int.TryParse(Key.Substring(Key.Length-1), out var lvl))
                lvl = 0;
            Level = lvl;
            LevelIcon = GameUtils.GetLevelSprite(Level);
            Icon = Utils.GetSprite(
                "Sprites/Abilities",
                configEntity.GetValueOrDefault<string>(ConfigConstants.PropertySprite, "ability_" + Key),
                true);
            if (Icon == null) // If there's no sprite for this level, try getting the icon without the level
                Icon = Utils.GetSpriteWithFallback(
                "Sprites/Abilities",
                "ability_" + noLevelKey,
                "ability_missingimage",
                hideOnFallback: Hidden);
            CooldownTime = configEntity.GetValueOrDefault<float>("cooldown.time", 0);
            // Without cooldown.type, the ability's own Key is the cooldown key.
            CooldownKey = configEntity.GetValueOrDefault<string>("cooldown.type", Key);
            ChargeEffect = configEntity.HasConfigEntityChild("charging")
                ? new AbilityChargeEffect(configEntity.GetChild("charging"), this)
                : null;
            
            
            var action = configEntity.GetValue<ConfigEntity>("action");
            var c = action.GetValue<string>(InfraConfigConstants.PropertyClass);
            var args = new object[] {action, this};
            // The class named in the action config is instantiated with the arguments (action
            // config, this ability), so that class needs a constructor taking them in this order;
            // AfterConstructor is only called once the object exists.
            Action = Utils.InstantiateByClass<PlayerActionBase>(c, typeof(PlayerActionBase), args);
            Action.AfterConstructor();
            ModifierSpecifiers = configEntity.ParseSet("modifier-specifiers");
        }
        
        public override string GenerateFullDescription()
        {
            var stb = new MyStringBuilder();
            stb.AddTextNextParagraph(base.GenerateFullDescription());
            stb.AddTextNextParagraph(GetChargeDescription());
            stb.AddTextNextLine(Action.FullDescription);
            stb.AddTextNextLine(GetCooldownDescription());
            return stb.ToString();
        }

        /// <summary>
        /// Gives the same text as GenerateFullDescription without the charge and cooldown parts.
        /// </summary>
        public string GetTrapDescription()
        {
            var stb = new MyStringBuilder();
            stb.AddTextNextParagraph(base.GenerateFullDescription());
            stb.AddTextNextLine(Action.FullDescription);
            return stb.ToString();
        }

        public bool CanUseNow() => Action.CanUseNow();

        string IIconTextSlabData.GetDisplayText() => "";

        private string GetChargeDescription()
        {
            if (ChargeEffect == null)
                return "";
            return TextUtils.GetText("abilities.charging-format", ChargeEffect.ChargeTime);
        }

        private string GetCooldownDescription()
        {
            // CooldownTime defaults to 0, so abilities with no cooldown.time produce an empty
            // string here.
            if (CooldownTime <= 0)
                return "";
            return TextUtils.GetText("abilities.cooldown-format", CooldownTime);
        }
    }
}
