/*
 * Defines an archeology entry from the "archeology" config. LoadFromConfig reads upkeep and
 * assigned costs, build time, modifiers and prerequisites, replaces hidden prerequisites with
 * their own prerequisites, and collects visible unlocks for icons. GetComplexHover, exposed
 * through HoverGenericGetter, turns this data into hover widgets: the prerequisite names, the
 * build time in cycles and the combined costs.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Utils = Infrastructure.Utils;

namespace RalsaNo
{
    public class ArcheologyType : UnlockRequiringType, IHasComplexHover
    {
        public AccurateInventory UpkeepCosts { get; private set; }
        public Inventory AssignedCosts { get; private set; }
        public int TimetoBuild { get; private set; }
        
        public ModifierSet Modifiers { get; protected set; }
        public HashSet<ArcheologyType> Prereqs { get; protected set; }
        public MyContainer<IIconTextSlabData> UnlockIcons { get; protected set; }
        public bool Hidden { get; protected set; }

        protected override string TypeConfigKey => "archeology";
        public System.Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter => GetComplexHover;

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            
            // A missing requires-unlock is only logged, and loading continues.
            if (!configEntity.HasPath("requires-unlock"))
                Utils.LogException($"Research {Key} doesn't have requires-unlock. Does it have a definition in Research.json?");

            UpkeepCosts = AccurateInventory.FromDict(configEntity.ParseDictionary<float>("upkeep-costs"));
            AssignedCosts = configEntity.ParseDictionary<int>(ConfigConstants.PropertyAssigned).ParseInventory();
            TimetoBuild = configEntity.GetValue<int>("time");
            Modifiers = ModifierSet.CreateFromParentConfig(configEntity, "archeology-" + Key);
            Prereqs = configEntity.ParseSetType<ArcheologyType>("prereqs", false);
            Hidden = configEntity.GetValueOrDefault("hidden", false);
            
            // If any prereqs are hidden archeologies, directly add their own prereqs instead
            foreach (var hiddenPrereq in Prereqs.ToArray())
            {
                if(!hiddenPrereq.Hidden)
                    continue;
                Prereqs.Remove(hiddenPrereq);
                foreach (var child in hiddenPrereq.Prereqs)
                    Prereqs.Add(child);
            }

            UnlockIcons = new MyContainer<IIconTextSlabData>();
            string unlockName = null;
            // Only unlocks flagged ShowUnlock are kept, in the order the unlock list yields them;
            // with no modifiers or unlocks, UnlockIcons stays empty.
            if(Modifiers?.Unlocks?.Unlocks != null)
                Modifiers.Unlocks.Unlocks
                    .Where(x => x.ShowUnlock)
                    .Iterate(x =>
                    {
                        if (unlockName == null)
                            unlockName = x.Name;
                        UnlockIcons.Add(x);
                    });
            
            Icon = Utils.GetSpriteWithFallback(
                "Sprites/Archeology",
                configEntity.GetValueOrDefault<string>(ConfigConstants.PropertySprite, "archeology_" + Key), "archeology_missingimage");
        }

        private IEnumerable<DisplayBuilderWidgetData> GetComplexHover()
        {
            var builder = new List<DisplayBuilderWidgetData>();

            builder.AddTitleWithIcon(TextUtils.GetText("general.archeology-unlock"), Utils.GetSprite("Sprites/Archeology", "archeology_ui"));
            builder.AddSubtitle(Name);
            builder.AddText(Description);

            if (Modifiers != null)
            {
                builder.AddText(Modifiers.Desc);
            }
            
            builder.AddSeparator();
            builder.AddSubtitle(TextUtils.GetText("windows.archeology-select.build-title"));
            
            // Prerequisite names are joined with commas and coloured as one block.
            if (Prereqs.Count > 0)
                builder.AddText(TextUtils.GetText("general.prereqs") + ": " + Prereqs.Select(x => x.Name).JoinString(", ").GetTextWithColor("#FFD57E"));
            
            // Build time is divided by the cycle length so it is shown in cycles, with at most one
            // decimal.
            builder.AddText(TextUtils.GetText("windows.archeology-select.time-desc", (TimetoBuild / GameConfig.CycleTimeInSeconds).ToString("0.#")));
            builder.AddText(TextUtils.GetText("windows.archeology-select.build-hover"));
            
            // Works on a copy so that adding the assigned costs does not change UpkeepCosts; the
            // production area is added only when the merged inventory has entries.
            var inventory = UpkeepCosts.MakeCopy();
            foreach (var item in AssignedCosts)
                inventory.Add(item.ItemType, item.Amount);
            
            if(inventory.values.Count > 0)
                builder.AddProductionArea(inventory);
            
            return builder;
        }
    }
}
