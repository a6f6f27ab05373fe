/*
 * Describes a playable tribe: its icons, granted modifiers, allowed game modes and an unlock flag
 * kept in PlayerPrefs under a per-tribe key. UnlockTribe writes that flag, shows a splash, and
 * grants an achievement once no tribe is locked. ReLockTribe deletes the flag again.
 */
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class TribeType : TypeBase, IHasIcon
    {
        private string prefLockKey;
        private bool unlockedThisSession;
        public ModifierSet Modifiers { get; protected set; }
        public Sprite Icon { get; protected set; }
        public Sprite TribeImage { get; protected set; }
        public bool RequiresUnlock { get; protected set; }
        public string[] GameModes { get; protected set; }

        /// <summary>
        /// Tribes that don't require unlocking count as unlocked; the others need a stored value
        /// above 0 under prefLockKey.
        /// </summary>
        public bool IsUnlocked => !RequiresUnlock || PlayerPrefs.GetInt(prefLockKey, 0) > 0;
        protected override string TypeConfigKey => "tribes";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            Icon = Utils.GetSpriteWithFallback("Sprites/Tribes",
                configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "tribe-icon_" + Key),
                "tribe-icon_missing");
            TribeImage = Utils.GetSpriteWithFallback("Sprites/Tribes",
                configEntity.GetValueOrDefault("large-image", "tribe-image_" + Key), "tribe-image_missing", default, false);

            Modifiers = ModifierSet.CreateFromParentConfig(configEntity, "tribe-" + Key);

            RequiresUnlock = configEntity.GetValueOrDefault("requires-unlock", true);
            GameModes = configEntity.ParseSet("game-modes").ToArray();
            // The key "~tribe~unlock~" plus the tribe key gives each tribe its own PlayerPrefs
            // entry. It is set during loading, so IsUnlocked relies on LoadFromConfig having run.
            prefLockKey = "~tribe~unlock~" + Key;
        }

        public string GetStatsDesc()
        {
            var sb = new MyStringBuilder();
            if (Modifiers != null)
            {
                sb.AddTextNextParagraph(Modifiers.GetDesc(false, true));
                // Only the first unlock that is an ActiveAbilityType adds its full description.
                if (Modifiers.Unlocks?.Unlocks?.Where(x => x is ActiveAbilityType).FirstOrDefault() is ActiveAbilityType abil)
                    sb.AddTextNextParagraph(abil.FullDescription);
            }

            return sb.ToString();
        }

        public void UnlockTribe()
        {
            // The session flag is set before the unlock check, so later calls in the same session
            // return at once, even after ReLockTribe has deleted the key.
            if (unlockedThisSession)
                return;

            unlockedThisSession = true;

            if (IsUnlocked)
                return;

            PlayerPrefs.SetInt(prefLockKey, 1);

            SplashMessageSystem.Instance.ShowUnlockSplash("unlocks.tribe-unlocked".GetText(), Name);
            // The achievement is set only when no tribe remains locked; tribes without
            // RequiresUnlock count as unlocked.
            foreach (var tribeType in TypesManager.Instance.GetAllEntities<TribeType>())
                if (!tribeType.IsUnlocked)
                    return;
            SystemsManager.Instance.AchievementsManager.SetAchievement("unlock-all-tribes");
        }

        public void ReLockTribe()
        {
            PlayerPrefs.DeleteKey(prefLockKey);
        }

        public string GetLockedText()
        {
            // Looks up "tribes.<Key>.unlocktext" through GetTextOrDefault.
            return $"tribes.{Key}.unlocktext".GetTextOrDefault();
        }
    }
}
