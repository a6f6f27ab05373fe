/*
 * Base for types that can be locked behind unlocks; it reads shared unlock and gamepedia settings
 * from config. IsUnlocked consults UnlocksManager only when IsRequiresUnlock is set.
 * ProductionType and ResearchType derive from it.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public abstract class UnlockRequiringType : TypeBase, IIconTextSlabData
    {
        protected string _unlockText;

        public bool IsRequiresUnlock { get; protected set; }

        public bool IsUnlocked => !IsRequiresUnlock || UnlocksManager.Instance.IsUnlocked(this);

        public string UnlockText => "unlocks.text-format".GetText(UnlockTypeName, Name);

        public virtual Sprite Icon { get; protected set; }
        public virtual string UnlockTypeName { get; protected set; }
        public virtual bool ShowInGamepedia { get; protected set; }
        public virtual bool ShowAsNewInGamepedia { get; protected set; }
        public virtual bool ShowUnlock { get; protected set; }
        public virtual HashSet<string> MissionsOnUnlock { get; protected set; }
        public virtual string AchievementOnBuild { get; protected set; }
        public virtual Sprite UnlockTypeIcon { get; protected set; }

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            // Requires an unlock unless the config turns it off.
            IsRequiresUnlock = configEntity.GetValueOrDefault("requires-unlock", true);
            // The type name comes from "unlocks.types.<TypeConfigKey>", for example
            // "unlocks.types.productions" for recipes.
            UnlockTypeName = ("unlocks.types." + TypeConfigKey).GetTextOrDefault();
            ShowInGamepedia = configEntity.GetValueOrDefault("show-gamepedia", true);
            // By default a type is flagged as new in the gamepedia only when it requires an
            // unlock.
            ShowAsNewInGamepedia = configEntity.GetValueOrDefault("show-new", IsRequiresUnlock);
            MissionsOnUnlock = configEntity.ParseSetType<string>("missions-on-unlock", false);
            ShowUnlock = configEntity.GetValueOrDefault("show-research-unlock", true);
            AchievementOnBuild = configEntity.GetValueOrDefault<string>("achievement-on-build");
        }

        /// <summary>
        /// Explicit interface implementation; the slab text is just Name.
        /// </summary>
        string IIconTextSlabData.GetDisplayText()
        {
            return Name;
        }
    }
}
