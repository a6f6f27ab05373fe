/*
 * Describes one quickbar slot, either a consumable item or a bare ability, saved as two ids where
 * -1 means unset. The constructor resolves the ids through TypesManager, and a consumable takes
 * priority, providing the ability too. Icon, count and hover text come from the consumable when
 * there is one and from the ability otherwise.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class QuickbarEntry : IHasLevelIcon
    {
        [System.Serializable]
        public class State
        {
            public int consumableItemId = -1;
            public int abilityTypeId = -1;
        }

        private State state;

        public ActiveAbilityType Ability { get; protected set; }
        public ItemComponentConsumable Consumable { get; protected set; }

        public Sprite Icon { get { return Consumable?.ItemType?.Icon ?? Ability?.Icon; } }
        public Sprite LevelIcon { get { return Consumable?.ItemType?.LevelIcon ?? Ability?.LevelIcon; } }
        /// <summary>
        /// -1 marks an ability-only entry; consumables report the player's current inventory count.
        /// </summary>
        public int Count { get { return Consumable != null ? PlayerCharacter.Instance.Inventory.GetItemCount(Consumable.ItemType) : -1; } }
        public string Hover
        {
            get
            {
                return Consumable != null ? Consumable.ItemType.Hover : Ability.Hover;
            }
        }

        /// <summary>
        /// Abilities store their type id and item instances store their item type id; any other
        /// object gives null.
        /// </summary>
        public static QuickbarEntry Create(IIconTextSlabData obj)
        {
            if (obj is ActiveAbilityType abl)
            {
                return new QuickbarEntry(new State() { abilityTypeId = abl.Id });
            }

            if (obj is IReadOnlyItemInstance itm)
            {
                return new QuickbarEntry(new State() { consumableItemId = ((IHasItemType)itm).ItemType.Id });
            }

            return null;
        }

        public QuickbarEntry(State state)
        {
            this.state = state;

            // A set consumable id wins, and the ability is then the consumable's own; the ability
            // id is only read when there is no consumable.
            Consumable = state.consumableItemId < 0 ? null : TypesManager.Instance.GetById<ItemType>(state.consumableItemId).TypeComponents.GetComponentOfType<ItemComponentConsumable>();
            Ability = Consumable == null ? TypesManager.Instance.GetById<ActiveAbilityType>(state.abilityTypeId) : Consumable.Ability;
        }

        public State GetState()
        {
            return state;
        }
    }
}
