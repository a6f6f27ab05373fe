/*
 * Manages five quickbar slots, each holding an ability or a consumable that carries an ability.
 * The runtime QuickbarEntry array and the saved State array are kept in step through
 * SetQuickbarItem. Init rebuilds the entries from the saved state, and using a slot checks that
 * the ability can be used, spends one consumable if needed, then activates the ability.
 */
using Infrastructure;

namespace RalsaNo
{
    public class PlayerQuickbar
    {
        public const int QuickSlotCount = 5;

        [System.Serializable]
        public class State
        {
            public QuickbarEntry.State[] entries;

            public State()
            {
                // A new quickbar starts with every slot empty (null).
                entries = new QuickbarEntry.State[QuickSlotCount];
                for (int i=0;i<QuickSlotCount;++i)
                {
                    entries[i] = null;
                }
            }
        }
        
        public static PlayerCharacter Instance;

        public QuickbarEntry[] QuickbarEntries { get; protected set; }
        
        private State state;

        public PlayerQuickbar(State state)
        {
            this.state = state;
            QuickbarEntries = new QuickbarEntry[QuickSlotCount];
        }

        public void Init()
        {
            // The bound also respects QuickSlotCount, so a longer saved array is cut to five
            // slots.
            for (int i = 0; i < state.entries.Length && i < QuickSlotCount; ++i)
            {
                SetQuickbarItem(state.entries[i] == null ? null : new QuickbarEntry(state.entries[i]), i);
            }
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
        }

        public void SetQuickbarItem(QuickbarEntry item, int location)
        {
            QuickbarEntries[location] = item;
            // The entry's own State object is stored, so later saves reflect this slot; a null
            // item clears it.
            state.entries[location] = item?.GetState();
        }

        public QuickbarEntry GetItem(int index)
        {
            return QuickbarEntries[index];
        }

        public void UseQuickbar(QuickbarEntry item, PlayerCharacter pc)
        {
            var consumable = item.Consumable;
            var ability = item.Ability;

            // Usability is checked before the consumable is taken, so a refused use costs no item.
            if (!ActiveAbilitiesManager.Instance.IsAbilityUsable(ability))
            {
                GameUtils.ShowErrorMessageWithSound(null, "error");
                return;
            }

            if (consumable != null)
            {
                // Player can't interact, do a check to see that he has this item in his inventory
                int removed = pc.Inventory.RemoveItem(consumable.ItemType, 1);
                // Not enough items
                if (removed == 0)
                {
                    GameUtils.ShowErrorMessageWithSound(null, "error");
                    return;
                }
            }

            // Activate it
            pc.ActivateAbility(ability, false);
        }

        /// <summary>
        /// Checks if the item is equipped in the quickbar
        /// !!Only works with item-instances (consumables/deployables)
        /// </summary>
        public bool IsEquipped(ItemType item)
        {
            // Ability-only entries have no consumable, so they never match a real item type here.
            foreach (var qb in QuickbarEntries)
            {
                if (qb?.Consumable?.ItemType == item) return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the cooldown status of the given quickbar slot
        /// </summary>
        public void GetQuickbarCooldown(int slot, out float val, out float normalized)
        {
            // An empty slot passes a null ability to the cooldown query.
            var abl = QuickbarEntries[slot]?.Ability;
            ActiveAbilitiesManager.Instance.GetAbilityCooldown(abl, out val, out normalized);
        }
    }
}
