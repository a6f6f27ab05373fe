/*
 * Shows a temporary "+N" slab for each collected item type. The four dictionaries keyed by
 * ItemType hold the slab, its data, its remaining display time and its running total. Another
 * collection of a listed type adds to the total and resets the timer. Simulate counts timers down
 * and, on expiry, destroys the slab and drops the key from all four dictionaries. When a world
 * position is given, the slab also plays a shrinking scale pop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class HudCollectedItemsScript : MonoBehaviour
	{
		public static HudCollectedItemsScript Instance { get; protected set; }

		[SerializeField] private Transform slabsParent;
		[SerializeField] private IconTextSlabScript slabPrefab;

		protected Dictionary<ItemType, IconTextSlabScript> slabs = new Dictionary<ItemType, IconTextSlabScript>();
		protected Dictionary<ItemType, IconTextSlabData> datas = new Dictionary<ItemType, IconTextSlabData>();
		protected Dictionary<ItemType, float> timers = new Dictionary<ItemType, float>();
		protected Dictionary<ItemType, int> counts = new Dictionary<ItemType, int>();

		protected float displayTime;
		protected float animTime;
		protected float animScale;

		public void Initialize()
		{
			slabsParent.DestroyChildren();
			slabs = new Dictionary<ItemType, IconTextSlabScript>();
			datas = new Dictionary<ItemType, IconTextSlabData>();
			displayTime = GameConfig.Config.GetValue<float>("display.items-collected.display-time");
			animTime = GameConfig.Config.GetValue<float>("display.items-collected.anim-time");
			animScale = GameConfig.Config.GetValue<float>("display.items-collected.anim-scale");

			// Published last, after config values and dictionaries are set.
			Instance = this;
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			// Iterates over a copy of the keys, because removing entries while enumerating the
			// live Keys collection would throw.
			foreach (var key in timers.Keys.ToArray())
			{
				// Subtracts the unscaledTime argument on each call. Example: with displayTime 3
				// and 1 per call, the slab is removed on the third call.
				if ((timers[key] = timers[key] - unscaledTime) <= 0)
				{
					timers.Remove(key);
					datas.Remove(key);
					Destroy(slabs[key].gameObject);
					slabs.Remove(key);
					counts.Remove(key);
				}
			}
		}

		public void ItemsCollected(ItemType item, int amount, WorldPosition worldPos)
		{
			if (datas.ContainsKey(item))
			{
				counts[item] += amount;
				// Example: collecting 2 and then 3 of one type shows "+ 5".
				datas[item].SetText("+ " + counts[item]);
				slabs[item].Refresh();
				timers[item] = displayTime;
				SlabInitialized(slabs[item], worldPos);

				return;
			}

			var data = GameUtils.CreateIconTextSlabDataFromItem(item, "+ " + amount);
			var slab = Utils.InstantiateChild(slabPrefab, slabsParent);
			// Sibling index 0 places the newest slab first under the parent.
			slab.transform.SetSiblingIndex(0);
			slab.Initialize(data);

			SlabInitialized(slab, worldPos);

			counts[item] = amount;
			datas[item] = data;
			slabs[item] = slab;
			timers[item] = displayTime;
		}

		protected void SlabInitialized(IconTextSlabBase slab, WorldPosition worldPos)
		{
			// Without a world position, no animation is added.
			if (worldPos == null) return;

			var slabRect = slab.transform as RectTransform;
			var anim = slab.gameObject.AddComponent<WidgetAnimateUi>();

			var queue = new Queue<WidgetAnimateUi.AnimationData>();
			queue.Enqueue(new WidgetAnimateUi.AnimationData(new WidgetAnimateUi.DoSomethingAnimationData(AnimCor())));
			anim.PerformAnimation(queue, SystemsManager.Instance.PubsubManager);

			IEnumerator AnimCor()
			{
				// Simulate may destroy the slab mid-animation. Unity reports destroyed objects as
				// null, hence the checks before each access.
				if (slab == null) yield break;

				var time = animTime;
				while (time > 0)
				{
					if (slab == null) yield break;
					// The scale runs from animScale down to 1 as time falls. Example: with
					// animScale 1.5, halfway through gives 1.25.
					var scale = Mathf.Lerp(1, animScale, time / animTime);
					slabRect.localScale = new Vector3(scale, scale, 1);
					time -= TimeManager.UnscaledDeltaTime;
					yield return null;
				}

				if (slab == null) yield break;
				slabRect.localScale = new Vector3(1, 1, 1);
				// After the scale is restored, the animation component is removed.
				Destroy(anim);
			}
		}
	}
}
