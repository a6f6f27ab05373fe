/*
 * Tracks the player's skill progression in a serializable State: owned perk ids, stat levels by
 * stat id, unspent upgrade points and level. Owning a perk or a stat level means its modifiers are
 * registered on the player unit through ModifiersManager, so each change to the state goes through
 * a method that adds or removes the matching modifiers. CacheSkills re-registers everything from a
 * loaded state. Changes are logged to analytics and can award an achievement keyed by the number
 * of assigned points.
 */
using System;
using Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo {
  public class SkillsManager {

    [Serializable]
    public class State {
      public HashSet<int> ownedPerks;
      public Dictionary<int, int> ownedStats;
      public int upgradePoints;
      public int level;

      public State() {
        ownedPerks = new HashSet<int>();
        ownedStats = new Dictionary<int, int>();
        // level keeps its default of 0.
        upgradePoints = 0;
      }
    }

    protected State state;

    protected bool firstCache = true;

    public int UpgradePoints {
      get { return state.upgradePoints; }
      protected set { state.upgradePoints = value; }
    }

    public int Level {
      get { return state.level; }
      protected set { state.level = value; }
    }

    /// <summary>
    /// Each perk counts as one point and each stat as its level, so two perks and a stat at level 3
    /// give 5.
    /// </summary>
    public int AssignedPoints { get { return state.ownedStats.Values.Sum() + state.ownedPerks.Count(); } }

    public SkillsManager(State state) {
      this.state = state;
    }

    public void CacheSkills() {
      // Only the first call passes true for the globals flag; later calls pass false.
      bool globals = firstCache;
      firstCache = false;
      foreach (var skillId in state.ownedPerks) {
        CachePerk(TypesManager.GetByIdWithNull<PlayerPerkType>(skillId), globals);
      }

      foreach (var skillId in state.ownedStats.Keys) {
        // A previous value of 0 means no modifiers are removed first; every level's modifiers are
        // simply set.
        CacheStat(TypesManager.GetByIdWithNull<PlayerStatType>(skillId), 0, globals);
      }
    }

    public bool IsPerkOwned(PlayerPerkType perk) {
      return state.ownedPerks.Contains(perk.Id);
    }

    public bool IsAvailable(PlayerPerkType perk) {
      // Requires the perk to be unlocked, its prerequisite perk (if any) to be owned, and every
      // stat requirement to be met.
      return perk.IsUnlocked && (perk.Prereq == null || IsPerkOwned(perk.Prereq)) && DoesHavePrereqStats(perk);
    }

    public bool DoesHavePrereqStats(PlayerPerkType perk) {
      foreach (var statReq in perk.StatReqs) {
        if (GetStat(statReq.Key) < statReq.Value) {
          return false;
        }
      }

      return true;
    }

    public void AddPerk(PlayerPerkType perk) {
      state.ownedPerks.Add(perk.Id);
      CachePerk(perk, true);
      if (perk.AddedEquipmentSlots.Count > 0) {
        PlayerCharacter.Instance.PlayerEquipment.AddSlots(perk.AddedEquipmentSlots);
      }

      AnalyticsManager.LogGenericEvent("PlayerActions:Skills:PerkAdded:" + perk.Key);
      CheckAchievements();
    }

    public IEnumerable<PlayerPerkType> GetAvailablePerks() {
      return TypesManager.Instance.GetAllEntities<PlayerPerkType>().Where(x => !IsPerkOwned(x) && IsAvailable(x));
    }

    public int GetStat(PlayerStatType stat) {
      return GetStat(stat.Id);
    }

    public int GetStat(int statId) {
      return state.ownedStats.GetOrDefault(statId, 0);
    }

    public void SetStat(PlayerStatType stat, int val) {
      AnalyticsManager.LogGenericEvent("PlayerActions:Skills:StatAdded:" + stat.Key + "-" + val);
      var prevVal = GetStat(stat);
      state.ownedStats[stat.Id] = val;
      // Passing the old value lets CacheStat remove the old levels' modifiers before it sets those
      // for the new level.
      CacheStat(stat, prevVal, true);
      CheckAchievements();
    }

    public void GiveUpgradePoint(bool increaseLevel) {
      // Points can be granted without raising the level.
      UpgradePoints++;
      if (increaseLevel) {
        Level++;
      }
    }

    public void RemoveUpgradePoint() {
      UpgradePoints--;
    }

    public void ResetSkillPoints() {
      // Each owned perk refunds one point; each stat refunds its level below. Ids are copied to
      // arrays first because the loops change these collections.
      UpgradePoints += state.ownedPerks.Count;
      foreach (var skillId in state.ownedPerks.ToArray()) {
        var skill = TypesManager.GetByIdWithNull<PlayerPerkType>(skillId);
        RemovePerk(skill);
      }

      foreach (var skillId in state.ownedStats.Keys.ToArray()) {
        var skill = TypesManager.GetByIdWithNull<PlayerStatType>(skillId);
        var val = GetStat(skill);
        // The value is read before SetStat zeroes it. The stat stays in ownedStats at 0 rather
        // than being removed, and each call logs to analytics and checks achievements.
        SetStat(skill, 0);
        UpgradePoints += val;
      }
    }

    protected void CachePerk(PlayerPerkType skill, bool globals) {
      ModifiersManager.Instance.SetModifiers(PlayerCharacter.Instance.PlayerUnit, skill.Modifiers, globals, true);
    }

    protected void UncachePerk(PlayerPerkType skill, bool globals) {
      ModifiersManager.Instance.RemoveModifiers(PlayerCharacter.Instance.PlayerUnit, skill.Modifiers, globals, true);
    }

    protected void CacheStat(PlayerStatType stat, int prevVal, bool globals) {
      var val = GetStat(stat);
      // Each level gets its own prefixed copy of ModifiersPerLevel, so the levels stay distinct:
      // going from 2 to 3 removes copies "1" and "2", then sets "1", "2" and "3".
      for (int i = 1; i <= prevVal; i++) {
        ModifiersManager.Instance.RemoveModifiers(PlayerCharacter.Instance.PlayerUnit, ModifierSet.CopyWithAddedPrefix(stat.ModifiersPerLevel, (i).ToString()), globals, true);
      }

      for (int i = 1; i <= val; i++) {
        ModifiersManager.Instance.SetModifiers(PlayerCharacter.Instance.PlayerUnit, ModifierSet.CopyWithAddedPrefix(stat.ModifiersPerLevel, (i).ToString()), globals, true);
      }
    }

    private void RemovePerk(PlayerPerkType perk) {
      state.ownedPerks.Remove(perk.Id);
      UncachePerk(perk, true);
      if (perk.AddedEquipmentSlots.Count > 0) {
        PlayerCharacter.Instance.PlayerEquipment.RemoveSlots(perk.AddedEquipmentSlots);
      }
    }

    private void CheckAchievements() {
      // Looks up the entry for the current total, for example
      // "config.infra-upgrades-achievements.5"; if there is no entry, no achievement is set.
      var achievementKey = GameConfig.Config.GetValueOrDefault<string>("config.infra-upgrades-achievements." + AssignedPoints);
      if (!string.IsNullOrEmpty(achievementKey)) {
        SystemsManager.Instance.AchievementsManager.SetAchievement(achievementKey);
      }
    }
  }
}
