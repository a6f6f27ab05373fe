/*
 * Live view over one ItemInstanceState. Amount is read from and written to that state, and the
 * item type is looked up once, from the type id through TypesManager, at construction. Add and
 * SetAmount are the only methods here that change the amount, and both raise onUpdated for
 * listeners.
 */
using System;
using RalsaNo.State;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ItemInstance: IReadOnlyItemInstance, ITextSlabContent, IIconTextSlabData
    {
        public event Action onUpdated;

        protected ItemInstanceState state;

        protected ItemType type;

        public ItemType ItemType => type;

        public int Amount => state.amount;

        /// <summary>
        /// Uses the owner's text getter when one was given; otherwise it falls back to the name and
        /// amount, such as "Iron: 4".
        /// </summary>
        public string TextSlabText
        {
            get
            {
                if (textGetter != null)
                {
                    return textGetter(this);
                }
                else
                {
                    return $"{ItemType.Name}: {Amount}";
                }
            }
        }

        public string TextSlabHover => null;
        public string Key => ItemType.Key;
        public Sprite Icon => type.Icon;
        public Sprite LevelIcon => type.LevelIcon;
        public string Hover => type.Hover;

        protected Func<ItemInstance, string> textGetter;

        public ItemInstance(ItemInstanceState state, Func<ItemInstance, string> textGetter = null)
        {
            this.state = state;
            this.textGetter = textGetter;
            type = TypesManager.Instance.GetById<ItemType>(state.typeId);
        }
        
        /// <summary>
        /// Creates its own state entry, so this instance belongs to no inventory's saved state and
        /// has no text getter.
        /// </summary>
        public ItemInstance(ItemType item, int amount): this (new ItemInstanceState(item.Id, amount))
        {}

        /// <summary>
        /// Has no bounds check, so the amount may reach zero or go negative; Inventory.RemoveItem
        /// uses the returned value to decide whether to drop the type.
        /// </summary>
        public int Add(int amount)
        {
            state.amount += amount;
            onUpdated?.Invoke();
            return state.amount;
        }

        public void SetAmount(int amount)
        {
            state.amount = amount;
            onUpdated?.Invoke();
        }

        public override string ToString()
        {
            return ItemType.Name + ": " + Amount;
        }

        /// <summary>
        /// Only the number, unlike TextSlabText and ToString, which also include the name.
        /// </summary>
        public string GetDisplayText()
        {
            return Amount.ToString();
        }

        public ItemInstanceState GetState()
        {
            return state;
        }
    }
}
