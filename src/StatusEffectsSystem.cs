/*
 * Applies timed status effects to map entities as modifier sets and persists each one as a
 * TemporaryModifierEntry.State in the serializable State. Requests made before the first Simulate
 * are queued. That first call rebuilds entries from the saved state, drops entries whose effect
 * type no longer resolves, then replays the queue. The entries list is kept sorted by end time so
 * expiry only inspects the front. Three lookup dictionaries mirror entries and are kept in step by
 * AddEntry and RemoveEntry. Simulate uses mapEntAddHandler, which only CityMapSet creates, so the
 * city map must be set first.
 */
using Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
	public class StatusEffectsSystem
	{

		/// <summary>
		/// Arguments of an AddStatusEffect call held until initialization.
		/// </summary>
		private class StatAddClass
		{
			public MapEntity entity;
			public float endTime;
			public StatusEffectType statEffect;
		}

		[Serializable]
		public class State
		{
			public HashSet<TemporaryModifierEntry.State> entries = new HashSet<TemporaryModifierEntry.State>();
		}

		/// <summary>
		/// Non-hidden entries on the player unit; each is refreshed every Simulate.
		/// </summary>
		public MyContainer<TemporaryModifierEntry> DisplayedMechEffects = new MyContainer<TemporaryModifierEntry>();


		protected StatusEffectsSystem.State state;

		protected MapInstance map;

		protected ModifiersManager modifiersManager;

		protected List<TemporaryModifierEntry> entries = new List<TemporaryModifierEntry>();

		/// <summary>
		/// Maps an effect type to the entities that carry it; a set is removed once it empties.
		/// </summary>
		protected Dictionary<StatusEffectType, HashSet<MapEntity>> activeEffects = new Dictionary<StatusEffectType, HashSet<MapEntity>>();
		/// <summary>
		/// Visual object spawned for an entry, destroyed when the entry is removed.
		/// </summary>
		protected Dictionary<TemporaryModifierEntry, GameObject> entryEffects = new Dictionary<TemporaryModifierEntry, GameObject>();
		protected Dictionary<MapEntity, HashSet<StatusEffectType>> effectsPerEntity = new Dictionary<MapEntity, HashSet<StatusEffectType>>();

		protected OrderedDelayedAddRegister<MapEntityComponentModifiers> mapEntAddHandler;
		protected bool initialized = false;

		private List<StatAddClass> toAddOnInit = new List<StatAddClass>();

		public StatusEffectsSystem(State state, ModifiersManager modifiersManager)
		{
			this.state = state;
			this.modifiersManager = modifiersManager;

			PubsubManager.Instance.cityMapSet += CityMapSet;
		}


		public void AddStatusEffect(MapEntity entity, float endTime, StatusEffectType statEffect)
		{
			if (initialized == false)
			{
				toAddOnInit.Add(new StatAddClass() {
					entity = entity,
					endTime = endTime,
					statEffect = statEffect
				});
				return;
			}

			// An entity already carrying this effect gets its existing entry extended and
			// re-sorted instead of a duplicate. If no matching entry is found, the error is logged
			// and a new entry is created anyway.
			if(activeEffects.GetOrDefault(statEffect)?.Contains(entity) ?? false)
			{
				foreach(var entry in entries)
				{
					if (entry.Entity == entity && entry.StatusEffect == statEffect)
					{
						entry.ExtendEndTime(endTime);
						SortEntries();
						return;
					}
				}
				Utils.LogException("Can't find active effect {0} / {1}", statEffect.Key, entity.DebugName);
			}

			var entryState = new TemporaryModifierEntry.State()
			{
				statusEffectId = statEffect.Id,
				entityRef = entity.GetObjectRef(),
				endTime = endTime
			};
			state.entries.Add(entryState);

			var newEntry = new TemporaryModifierEntry(entryState, this.map);

			AddEntry(newEntry, true, true);
		}

		public void RemoveStatusEffect(MapEntity entity, StatusEffectType statEffect)
		{
			if(activeEffects.GetOrDefault(statEffect)?.Contains(entity) ?? false)
			{
				foreach(var entry in entries)
				{
					if (entry.Entity == entity && entry.StatusEffect == statEffect)
					{
						RemoveEntry(entry);
						return;
					}
				}
				Utils.LogException("Can't find active effect {0} / {1}", statEffect.Key, entity.DebugName);
			}
			else
			{
				// When the effect is not active, any queued request for it is dropped, so a
				// removal before initialization cancels a pending add.
				toAddOnInit.RemoveAll(x => x.statEffect == statEffect && x.entity == entity);
			}
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			if(initialized == false)
			{
				initialized = true;

				// Iterates over a copy because unresolved entries are removed from state.entries
				// inside the loop. Restored entries are added unsorted and without effect prefabs,
				// then sorted once.
				foreach (var state in this.state.entries.ToArray())
				{
					var entry = new TemporaryModifierEntry(state, this.map);
					if(entry.StatusEffect == null)
					{
						Debug.LogWarning("Removed status effect");
						this.state.entries.Remove(state);
						continue;
					}
					AddEntry(entry, false, false);
				}
				SortEntries();

				// initialized is already true here, so each replayed request goes straight to the
				// live path.
				foreach(var data in toAddOnInit)
				{
					AddStatusEffect(data.entity, data.endTime, data.statEffect);
				}
				toAddOnInit.Clear();

			}

			// Runs the queued component add and remove handlers, that is StatComponentAdded and
			// StatComponentRemoved.
			mapEntAddHandler.CallHandlers();

			var gameTime = SystemsManager.Instance.TimeManager.GameTime;
			// Sorting lets this stop at the first unexpired entry. Example: end times 10, 12 and
			// 20 at game time 12 remove the first two. Entries with an infinite end time never
			// expire here.
			while(entries.Count > 0 && entries[0].EndTime <= gameTime)
			{
				RemoveEntry(entries[0]);
			}


			foreach(var effect in DisplayedMechEffects)
			{
				effect.Refresh();
			}
		}

		public IEnumerable<StatusEffectType> GetActiveEffectsForEntity(MapEntity entity)
		{
			// The other callers of GetOrDefault here null-check its result, so expect null for an
			// entity with no effects.
			return effectsPerEntity.GetOrDefault(entity);
		}

		protected void CityMapSet(MapInstance cityMap)
		{
			if (this.map != null)
				Utils.LogException("Setting city map twice, StatusEffectsSystem does not support this. Need to reset this system.");

			map = cityMap;
			map.ObjectsManager.onEntityRemoved += EntityRemoved;
			map.UnitsManager.onEntityRemoved += EntityRemoved;

			// Modifier components on both objects and units go through one ordered delayed
			// register, so their handlers run during Simulate.
			mapEntAddHandler = new OrderedDelayedAddRegister<MapEntityComponentModifiers>(StatComponentAdded, StatComponentRemoved);
			map.ObjectsManager.RegisterComponentHandler<MapEntityComponentModifiers>(mapEntAddHandler.ObjectAdded, mapEntAddHandler.ObjectRemoved);
			map.UnitsManager.RegisterComponentHandler<MapEntityComponentModifiers>(mapEntAddHandler.ObjectAdded, mapEntAddHandler.ObjectRemoved);
		}

		protected void AddEntry(TemporaryModifierEntry entry, bool sort, bool showEffect)
		{

			entries.Add(entry);
			activeEffects.GetOrAddNew(entry.StatusEffect).Add(entry.Entity);
			effectsPerEntity.GetOrAddNew(entry.Entity).Add(entry.StatusEffect);

			modifiersManager.SetModifiers(entry.Entity, entry.StatusEffect.Modifiers);
			var prefab = entry.StatusEffect.EffectPrefab;
			// Restored entries pass false here, so loading a save spawns no prefabs. An existing
			// prefab for the entry is destroyed and replaced. The new one is parented under the
			// entity's MonoBehaviour transform.
			if (showEffect && string.IsNullOrEmpty(prefab) == false)
			{
				if (entryEffects.ContainsKey(entry))
				{
					Utils.LogException("Trying to create an effect prefab when one exists for stateffect {0} entity {1}", entry.StatusEffect.Key, entry.Entity.DebugName);
					GameObject.Destroy(entryEffects[entry]);
				}
				var effectObj = Utils.InstantiateChild(ResourceLoader<GameObject>.GetResource("Prefabs/Effects", prefab), GameUtils.GetMapEntityScript(entry.Entity).MonoBehaviour.transform);
				entryEffects[entry] = effectObj;
			}

			if (sort)
				SortEntries();


			if (entry.Entity == PlayerCharacter.Instance?.PlayerUnit)
			{
				if (entry.StatusEffect.Hidden == false)
				{
					DisplayedMechEffects.Add(entry);
				}

				var ongoingSoundName = entry.StatusEffect.OngoingSound;
				// The loop sound starts only if the entry still has time left.
				if (string.IsNullOrEmpty(ongoingSoundName) == false && (entry.EndTime - SystemsManager.Instance.TimeManager.GameTime) > 0)
				{
					AudioManager.Instance.PlayClipLoop(ongoingSoundName);
				}
			}
		}

		protected void RemoveEntry(TemporaryModifierEntry entry)
		{
			this.entries.Remove(entry);
			// Removing the state as well keeps the entry from coming back after a save.
			this.state.entries.Remove(entry.GetState());

			var entitiesWithEffect = activeEffects.GetOrDefault(entry.StatusEffect);
			if (entitiesWithEffect != null)
			{
				entitiesWithEffect.Remove(entry.Entity);
				if (entitiesWithEffect.Count == 0)
				{
					activeEffects.Remove(entry.StatusEffect);
				}
			}

			var entityEffects = effectsPerEntity.GetOrDefault(entry.Entity);
			if (entityEffects != null)
			{
				entityEffects.Remove(entry.StatusEffect);
				if (entityEffects.Count == 0)
					effectsPerEntity.Remove(entry.Entity);
			}

			MapEntity entity = entry.Entity;
			// For the player-character unit, the modifiers are removed from
			// PlayerCharacter.Instance.PlayerUnit and its ongoing sound is stopped.
			if(entity is Unit { Type: { Key: "player-character"} } playerCharacterEntity)
			{
				entity = PlayerCharacter.Instance.PlayerUnit;

				var ongoingSoundName = entry.StatusEffect.OngoingSound;
				if (string.IsNullOrEmpty(ongoingSoundName) == false)
				{
					AudioManager.Instance.StopAudioSource(ongoingSoundName);
				}
			}
			modifiersManager.RemoveModifiers(entity, entry.StatusEffect.Modifiers);

			if(entryEffects.ContainsKey(entry))
			{
				GameObject.Destroy(entryEffects[entry]);
				entryEffects.Remove(entry);
			}

			if (entry.Entity == PlayerCharacter.Instance?.PlayerUnit)
			{
				DisplayedMechEffects.Remove(entry);
			}
		}

		protected void SortEntries()
		{
			entries.Sort((x, y) => x.EndTime.CompareTo(y.EndTime));
		}

		protected void EntityRemoved(MapEntity entity)
		{
			// Walks backward because RemoveEntry shrinks entries, and indices below the current
			// one stay valid.
			for(int i = entries.Count - 1; i >= 0; --i)
			{
				if(entries[i].Entity == entity)
				{
					RemoveEntry(entries[i]);
				}
			}
		}

		protected void StatComponentAdded(MapEntityComponentModifiers comp)
		{
			if (comp.Modifiers != null)
			{
				// The entity id prefix makes each entity's copy of the modifiers distinct.
				// StatComponentRemoved builds the same prefix so the identical set is removed.
				var modifierSet = ModifierSet.CopyWithAddedPrefix(comp.Modifiers, comp.MapEntity.EntityId.ToString());
				modifiersManager.SetModifiers(comp.MapEntity, modifierSet);
			}

			if (comp.StatusEffects != null)
			{
				foreach (var effectType in comp.StatusEffects)
				{
					// An infinite end time lasts until the component or the entity is removed.
					AddStatusEffect(comp.MapEntity, float.PositiveInfinity, effectType);
				}
			}
		}

		protected void StatComponentRemoved(MapEntityComponentModifiers comp)
		{
			if (comp.Modifiers != null)
			{
				var modifierSet = ModifierSet.CopyWithAddedPrefix(comp.Modifiers, comp.MapEntity.EntityId.ToString());
				modifiersManager.RemoveModifiers(comp.MapEntity, modifierSet);
			}

			if (comp.StatusEffects != null)
			{
				foreach (var effectType in comp.StatusEffects)
				{
					RemoveStatusEffect(comp.MapEntity, effectType);
				}
			}
		}
	}
}
