/*
 * Keeps item amounts as floats keyed by item type, so fractional costs and production rates can be
 * summed, subtracted and scaled in place. Add, Sub and Mul all go through PerformOp, which drops
 * any entry that lands exactly on zero. They return this, so calls can be chained. Use MakeCopy
 * first when the original must stay unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class AccurateInventory
	{
		public Dictionary<ItemType, float> values = new Dictionary<ItemType, float>();

        public AccurateInventory()
        {
        }

        public static AccurateInventory FromInventory(IReadOnlyInventory inv)
        {
            var result = new AccurateInventory();
            foreach (var itemInstance in inv.Items)
            {
                result.values[itemInstance.ItemType] = itemInstance.Amount;
            }

            return result;
        }

		public static AccurateInventory FromDict(Dictionary<string, float> dict)
		{
			var result = new AccurateInventory();
			foreach(var kv in dict)
			{
				result.Add(TypesManager.GetByKeyWithNull<ItemType>(kv.Key), kv.Value);
			}

			return result;
		}

		/// <summary>
		/// The copy gets its own dictionary, so later arithmetic on either instance does not touch
		/// the other.
		/// </summary>
		public AccurateInventory MakeCopy()
		{
			return new AccurateInventory()
			{
				values = new Dictionary<ItemType, float>(values)
			};
		}

        public AccurateInventory Add(AccurateInventory other)
		{
			PerformOp(other.values, (x, y) => x + y);

			return this;
		}

        public void Add(ItemType item, float amount)
        {
            values[item] = amount + values.GetOrAdd(item);
        }

        public AccurateInventory Sub(AccurateInventory other)
		{
			PerformOp(other.values, (x, y) => x - y);

			return this;
		}

		/// <summary>
		/// Builds a dictionary mapping every current key to the multiplier and multiplies entry by
		/// entry. A multiplier of 0 therefore removes all entries.
		/// </summary>
		public AccurateInventory Mul(float multiplier)
		{
			PerformOp(values.ToDictionary(x => x.Key, x => multiplier), (x, y) => x * y);

			return this;
		}

	    public void Clear()
	    {
		    values.Clear();
	    }

	    /// <summary>
	    /// A key missing here starts from the default value, so subtracting {stone:3} from an empty
	    /// inventory leaves stone at -3. Results equal to exactly zero are removed, so {wood:4}
	    /// minus {wood:4} leaves no wood key.
	    /// </summary>
	    protected void PerformOp(Dictionary<ItemType, float> other, Func<float, float, float> op)
        {
            foreach (var kv in other)
            {
                values.GetOrAdd(kv.Key);
				values[kv.Key] = op.Invoke(values[kv.Key], kv.Value);

                if(values[kv.Key] == 0)
                {
                    values.Remove(kv.Key);
                }
            }
        }

        public MyContainer<IIconTextSlabData> CreateIconTextSlabContainer()
        {
            var result = new MyContainer<IIconTextSlabData>();
            foreach (var kv in values)
            {
                // The "0.#" format keeps at most one decimal, so 3.0 shows as "3" and 2.26 as
                // "2.3".
                result.Add(GameUtils.CreateIconTextSlabDataFromItem(kv.Key, kv.Value.ToString("0.#")));
            }

            return result;
        }
    }
}
