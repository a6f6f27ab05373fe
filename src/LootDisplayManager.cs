/*
 * Animates loot pickups in the scene. New loot arcs from a source point down to its floor spot,
 * and picked-up loot flies toward the player and is then destroyed. The animations are plain
 * enumerators that Simulate steps with a delta passed in by the caller, so they move only while
 * Simulate is called. lootObjects maps each loot instance to its object, and each callback fires
 * when its animation ends. Create builds the GameObject and loads the prefab, curves and random
 * ranges before any show call.
 */
using Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
	public class LootDisplayManager : MonoBehaviour
	{
		public IEnumerable<KeyValuePair<LootPickupInstance, GameObject>> AllLootObjects
		{
			get
			{
				return lootObjects;
			}
		}

		public static LootDisplayManager Create(Transform parent, MapInstance map)
		{
			LootDisplayManager ret = new GameObject("LootDisplayManager").AddComponent<LootDisplayManager>();
			ret.transform.SetParent(parent);
			ret.Initialize(map);
			return ret;
		}

		public void ShowNewLoot(WorldPosition source, LootPickupInstance loot, Action<LootPickupInstance> callBack)
		{
			// The enumerator is not advanced here; its first step runs on the next Simulate.
			coroutines.Add(AppearCoroutine(source, loot, callBack));
		}
		public void ShowLootNoAnimation(LootPickupInstance loot)
		{
			// Places the loot at once at the floor height of its grid cell, with no animation and
			// no callback.
			CreateLootObj(loot, loot.WorldPosition.ToVector3(map.FloorHeightManager.GetHeight(loot.GridPosition)));
		}

		public void PickupLoot(LootPickupInstance loot, Action<LootPickupInstance> callBack)
		{
			coroutines.Add(PickCoroutine(loot, callBack));
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			// Finished enumerators are gathered and removed after the loop, because removing items
			// from the HashSet while iterating it would throw.
			List<IEnumerator> removeCoroutines = new List<IEnumerator>();
			// This is stored in a field so that each running enumerator reads the current step's
			// delta after it resumes from a yield.
			this.deltaTime = deltaTime;
			foreach (IEnumerator coroutine in coroutines)
			{
				if (!coroutine.MoveNext())
				{
					removeCoroutines.Add(coroutine);
				}
			}
			foreach (IEnumerator coroutine in removeCoroutines)
			{
				coroutines.Remove(coroutine);
			}
		}

		private void Initialize(MapInstance map)
		{
			this.map = map;
			lootPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Other", "LootPickupPrefab");
			appearTimeConfig = GameConfig.Config.GetValue<RangeValue>("display.loot.appear-time");
			appearHeightConfig = GameConfig.Config.GetValue<RangeValue>("display.loot.appear-height");
			appearStartVelY = GameConfig.Config.GetValue<RangeValue>("display.loot.start-vel-y");
			appearDelayConfig = GameConfig.Config.GetValue<RangeValue>("display.loot.appear-delay");
			pickupTimeConfig = GameConfig.Config.GetValue<RangeValue>("display.loot.pickup-time");
			pickupHeight = GameConfig.Config.GetValue<float>("display.loot.pickup-height");
			pickCurveX = ResourceLoader<CurveScript>.GetResource("Curves", "LootPickupCurveX").curve;
			pickCurveY = ResourceLoader<CurveScript>.GetResource("Curves", "LootPickupCurveY").curve;
		}

		protected Dictionary<LootPickupInstance, GameObject> lootObjects = new Dictionary<LootPickupInstance, GameObject>();
		protected HashSet<IEnumerator> coroutines = new HashSet<IEnumerator>();
		protected GameObject lootPrefab;
		protected MapInstance map;
		protected float deltaTime;
		protected RangeValue appearTimeConfig;
		protected RangeValue appearHeightConfig;
		protected RangeValue appearStartVelY;
		protected RangeValue appearDelayConfig;
		protected RangeValue pickupTimeConfig;
		protected float pickupHeight;
		protected AnimationCurve pickCurveX;
		protected AnimationCurve pickCurveY;

		private IEnumerator AppearCoroutine(WorldPosition source, LootPickupInstance loot, Action<LootPickupInstance> callBack)
		{
			Vector3 startVect = source.ToVector3(appearHeightConfig.GetRandomFloat());
			Vector3 endVect = loot.WorldPosition.ToVector3(map.FloorHeightManager.GetHeight(loot.GridPosition));
			float appearTime = appearTimeConfig.GetRandomFloat();

			// The delay counts simulation time, so it passes only as Simulate supplies positive
			// deltas.
			float appearDelay = appearDelayConfig.GetRandomFloat();
			{
				float time = 0;
				while (time < appearDelay)
				{
					yield return null;
					time += deltaTime;
				}
			}

			// The object exists only after the delay, so PickupLoot must wait for the appear
			// callback, or the lootObjects lookup in PickCoroutine throws.
			GameObject obj = CreateLootObj(loot, startVect);

			float v0 = appearStartVelY.GetRandomFloat();
			// The height follows y0 + v0·t − a·t²/2, with a chosen so that it lands on the end
			// height at appearTime. For example, v0 = 4, T = 1, start at 2 and end at 0 gives a =
			// 8 + 4 = 12, and y(1) = 2 + 4 − 6 = 0.
			float a = 2f * v0 / appearTime - 2f * (endVect.y - startVect.y) / (appearTime * appearTime);
			{
				float time = 0f;
				while (time < appearTime)
				{
					float y = startVect.y +
							 ((v0) * time) - (a * time * time / 2f);
					Vector3 vect = Vector3.Lerp(startVect, endVect, time / appearTime);
					vect.y = y;
					obj.transform.position = vect;
					yield return null;
					time += deltaTime;
				}
			}
			// The loop stops at its last step before appearTime, so the object is snapped exactly
			// onto the floor spot.
			obj.transform.position = endVect;
			callBack(loot);
		}
		private IEnumerator PickCoroutine(LootPickupInstance loot, Action<LootPickupInstance> callBack)
		{
			GameObject obj = lootObjects[loot];
			Vector3 startVect = obj.transform.position;
			float pickupTime = pickupTimeConfig.GetRandomFloat();

			float time = 0f;
			while (time < pickupTime)
			{
				float timePercent = time / pickupTime;
				// The height eases along pickCurveY toward pickupHeight, while the horizontal move
				// follows pickCurveX toward the player's position, which is re-read on every step
				// so the loot tracks a moving player.
				float y = Mathf.Lerp(startVect.y, pickupHeight, pickCurveY.Evaluate(timePercent));
				Vector3 vect = Vector3.Lerp(startVect, PlayerCharacter.Instance.Position.ToVector3(pickupHeight), pickCurveX.Evaluate(timePercent));
				vect.y = y;
				obj.transform.position = vect;
				yield return null;
				time += deltaTime;
			}
			// The object is destroyed and its entry dropped before the callback runs, so the
			// callback no longer finds this loot in AllLootObjects.
			Destroy(obj);
			lootObjects.Remove(loot);
			callBack(loot);
		}
		private GameObject CreateLootObj(LootPickupInstance loot, Vector3 pos)
		{
			GameObject obj = Utils.InstantiateChild(lootPrefab, transform);
			obj.transform.position = pos;
			lootObjects[loot] = obj;
			return obj;
		}
	}
}
