/*
 * Loads a research node from the "research" config: start costs, base point cost, granted
 * modifiers, prerequisites and grid position. Hidden prerequisites are replaced by their own
 * prerequisites. The unlocks that the modifiers grant become icon slabs, which also give a
 * fallback icon and name.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ResearchType : UnlockRequiringType
    {
        /// <summary>
        /// Base point cost, read from "time" with a default of 5 and exposed unchanged by
        /// ResearchPointsBase.
        /// </summary>
        private int researchPoints;
        public static IEnumerable<ResearchType> AllNonHidden =>
            TypesManager.Instance.GetAllEntities<ResearchType>().Where(x => !x.Hidden);

        public Inventory StartCosts { get; protected set; }
        public ModifierSet Modifiers { get; protected set; }
        public HashSet<ResearchType> Prereqs { get; protected set; }
        public GridPosition Position { get; protected set; }
        public bool Special { get; protected set; }
        public bool IsRepeating { get; protected set; }
        public bool Hidden { get; protected set; }

        /// <summary>
        /// Only ordinary nodes count; repeating, hidden or special ones are left out.
        /// </summary>
        public bool RequiredForAchievement => !IsRepeating && !Hidden && !Special;
        public int ExtraPerRepeat { get; protected set; }
        public MyContainer<IIconTextSlabData> UnlockIcons { get; protected set; }
        public int ResearchPointsBase => researchPoints;

        protected override string TypeConfigKey => "research";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            // A missing "requires-unlock" entry is logged, but loading continues.
            if (!configEntity.HasPath("requires-unlock"))
                Utils.LogException("Research {0} doesn't have requires-unlock. Does it have a definition in Research.json?", Key);

            StartCosts = GameUtils.ParseInventory(configEntity.ParseDictionary<int>("costs"));
            researchPoints = configEntity.GetValueOrDefault("time", 5);
            Modifiers = ModifierSet.CreateFromParentConfig(configEntity, $"research-{Key}");
            Prereqs = configEntity.ParseSetType<ResearchType>("prereqs", false);
            Position = configEntity.GetValueOrDefault<GridPosition>("position");
            Special = configEntity.GetValueOrDefault("special", false);
            IsRepeating = configEntity.GetValueOrDefault("repeating", false);
            ExtraPerRepeat = configEntity.GetValueOrDefault("repeat-extra", 0);
            Hidden = configEntity.GetValueOrDefault("hidden", false);

            // Iterates a snapshot because Prereqs changes inside the loop. A hidden prereq is
            // swapped for the prereqs it holds: if A needs hidden H and H needs B, A ends up
            // needing B.
            foreach (var researchType in Prereqs.ToArray())
            {
                if (researchType.Hidden)
                {
                    Prereqs.Remove(researchType);
                    foreach (var hiddenPrereq in researchType.Prereqs)
                        Prereqs.Add(hiddenPrereq);
                }
            }
            
            // Special nodes may lack a position; any other node without one logs an error.
            if (!Special && Position == null)
                Debug.LogError("Research doesn't have position: " + Key);

            UnlockIcons = new MyContainer<IIconTextSlabData>();
            // Remembers the name of the first shown unlock as a fallback for Name below.
            string unlockName = default;
            Modifiers?.Unlocks?.Unlocks?.Where(x => x.ShowUnlock).Iterate(x =>
            {
                if (unlockName == null)
                    unlockName = x.Name;
                UnlockIcons.Add(x);
            });

            // A non-empty modifier description adds a "bonuses" slab after the unlock slabs.
            if (!string.IsNullOrEmpty(Modifiers?.Desc))
                UnlockIcons.Add(new IconTextSlabData(Utils.GetSprite("Sprites/Ui", "unlock_bonus"),
                    "bonuses", "general.unlock-bonuses".GetText(), Modifiers.Desc));

            Icon = Utils.GetSprite("Sprites/Research",
                configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, $"research_{Key}"), true);
            // With no research sprite, the first slab's icon is used, taken from an unlock or from
            // the bonus slab.
            if (Icon == null) Icon = UnlockIcons.FirstOrDefault()?.Icon;

            var nameKey = configEntity.GetValueOrDefault(ConfigConstants.PropertyName, $"research.{Key}.name");
            // Name comes from the text key, else the first unlock's name, else the raw Key with an
            // error logged.
            Name = nameKey.HasKey() ? nameKey.GetText() : unlockName;
            if (Name == null)
            {
                Debug.LogError("Can't find name for research: " + Key);
                Name = Key;
            }
        }
    }
}
