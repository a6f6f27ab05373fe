/*
 * Tracks which unlock types are active by counting how many applied UnlocksDef objects grant each
 * one, so overlapping sources stack. For example, two defs unlocking the same type give a count of
 * 2, and removing one keeps it unlocked.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class UnlocksManager
    {
        public static UnlocksManager Instance { get; protected set; }

        protected Dictionary<UnlockRequiringType, int> unlocked;

        public UnlocksManager()
        {
            Instance = this;
            unlocked = new Dictionary<UnlockRequiringType, int>();
        }

        public void AddUnlock(UnlocksDef def)
        {
            foreach (var item in def.Unlocks)
            {
                // Tutorial missions and the research graph rebuild run on every add, even when the
                // type was already unlocked.
                unlocked[item] = unlocked.GetOrDefault(item, 0) + 1;
                GameUtils.ActivateTutorial(item.MissionsOnUnlock);
                if (item is ResearchType)
                    SystemsManager.Instance?.PanelManager?.ResearchWindow?.ForceRecreateGraph();
            }
        }

        public void RemoveUnlock(UnlocksDef def)
        {
            foreach (var item in def.Unlocks)
            {
                var curVal = unlocked.GetOrDefault(item, 0);
                // Removing from a zero count does nothing; reaching zero deletes the entry instead
                // of storing 0.
                if (curVal != 0)
                {
                    if (curVal == 1)
                        unlocked.Remove(item);
                    else
                        unlocked[item] = curVal - 1;
                }
            }
        }

        public bool IsUnlocked(UnlockRequiringType type)
        {
            // The debug unlockAllBuildings flag reports every type as unlocked, whatever the
            // counts.
            return DebugSettings.Instance.unlockAllBuildings || unlocked.GetOrDefault(type, 0) > 0;
        }
    }
}
