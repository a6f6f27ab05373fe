/*
 * Keeps all stat modifiers, in one global store plus one store per map entity, and computes
 * modified stat values from them. SetModifiers and RemoveModifiers update the stores, then raise
 * onModifierChanged once per changed stat, passing the entity for entity modifiers and null for
 * global ones. ApplyModifiers sums or multiplies the matching modifiers from both stores according
 * to the stat's formula type. The latest constructed instance becomes Instance.
 */
#pragma warning disable CS0649
using System;
using System.Linq;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class StatModifiersManager
    {
        public static StatModifiersManager Instance { get; protected set; }

        public event Action<StatModifierType, MapEntity> onModifierChanged;

        protected StatModifiersEntity globalModifiers;
        /// <summary>
        /// Entries exist only while the entity has at least one modifier; RemoveModifier deletes
        /// empty ones.
        /// </summary>
        protected Dictionary<MapEntity, StatModifiersEntity> entityModifiers = new Dictionary<MapEntity, StatModifiersEntity>();

        /// <summary>
        /// Read from config.debugmodifiers, default false; when on, each set or remove logs the
        /// resulting sum.
        /// </summary>
        protected bool debugModifiers;

        public StatModifiersManager()
        {
            globalModifiers = new StatModifiersEntity();
            Instance = this;

            debugModifiers = GameConfig.Config.GetValueOrDefault("config.debugmodifiers", false);
        }

        /// <summary>
        /// A global modifier is applied only if handleGlobal is set, and a non-global one only if
        /// handleNonGlobal is set. Events fire after all updates, once per distinct stat, so adding
        /// three modifiers to one stat raises one event.
        /// </summary>
        public void SetModifiers(MapEntity entity, IEnumerable<StatModifierInstance> modifiers, 
            bool handleGlobal = true, bool handleNonGlobal = true)
        {
            var changedStats = new HashSet<StatModifierType>();
            var changedGlobalStats = new HashSet<StatModifierType>();
            foreach (var mod in modifiers)
            {
                if ((handleGlobal && mod.IsGlobal) || (handleNonGlobal && !mod.IsGlobal))
                {
                    SetModifier(entity, mod);

                    if (mod.IsGlobal)
                        changedGlobalStats.Add(mod.stat);
                    else
                        changedStats.Add(mod.stat);
                }
            }

            foreach (var item in changedStats)
                onModifierChanged?.Invoke(item, entity);

            foreach (var item in changedGlobalStats)
                onModifierChanged?.Invoke(item, null);
        }

        /// <summary>
        /// Works like SetModifiers; removing a modifier that is not stored still raises the change
        /// event for its stat.
        /// </summary>
        public void RemoveModifiers(MapEntity entity, IEnumerable<StatModifierInstance> modifiers,
            bool handleGlobal = true, bool handleNonGlobal = true)
        {
            var changedStats = new HashSet<StatModifierType>();
            var changedGlobalStats = new HashSet<StatModifierType>();
            foreach (var mod in modifiers)
            {
                if ((handleGlobal && mod.IsGlobal) || (handleNonGlobal && !mod.IsGlobal))
                {
                    RemoveModifier(entity, mod);

                    if (mod.IsGlobal)
                        changedGlobalStats.Add(mod.stat);
                    else
                        changedStats.Add(mod.stat);
                }
            }

            foreach (var item in changedStats)
                onModifierChanged?.Invoke(item, entity);

            foreach (var item in changedGlobalStats)
                onModifierChanged?.Invoke(item, null);
        }

        /// <summary>
        /// A null entity reads the global store; an entity without a store yields null.
        /// </summary>
        public IEnumerable<StatModifierInstance> GetModifiers(MapEntity entity, StatModifierType stat, string specifier)
        {
            var target = entity == null ? globalModifiers : entityModifiers.GetOrDefault(entity);
            return target?.GetModifiers(stat, specifier);
        }

        // useful for shuttles etc..., needed to preserved modifiers
        public void ReplaceEntity(MapEntity src, MapEntity dst)
        {
            if (!entityModifiers.ContainsKey(src))
                return;

            // dst takes over src's store, replacing any store dst already had.
            entityModifiers[dst] = entityModifiers[src];
            entityModifiers.Remove(src);
        }

        /// <summary>
        /// The string overloads resolve the stat key through TypesManager and delegate to the typed
        /// versions.
        /// </summary>
        public float ApplyModifiers(float orig, MapEntity entity, string stat, IEnumerable<string> specifiers = null)
        {
            return ApplyModifiers(orig, entity, TypesManager.GetByKeyWithNull<StatModifierType>(stat), specifiers);
        }

        public float ApplyModifiersWithDebug(float orig, MapEntity entity, string stat, IEnumerable<string> specifiers = null)
        {
            return ApplyModifiersWithDebug(orig, entity, TypesManager.GetByKeyWithNull<StatModifierType>(stat), specifiers);
        }

        /// <summary>
        /// Same computation as ApplyModifiers, plus a log of the input, stat, specifiers and
        /// result.
        /// </summary>
        public float ApplyModifiersWithDebug(float orig, MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers = null)
        {
            float val;
            if (stat.FormulaType == StatFormulaType.Multiplicative)
            {
                val = orig * Mathf.Max(0f, 1f + GetModifiersMultiplierAdditive(entity, stat, specifiers));
            }
            else if (stat.FormulaType == StatFormulaType.Additive)
            {
                val = orig + GetModifiersMultiplierAdditive(entity, stat, specifiers);
            }
            else if (stat.FormulaType == StatFormulaType.Exponential)
            {
                val = orig * GetModifiersMultiplierExponential(entity, stat, specifiers);
            }
            else
                throw new LoggedException("Unknown stat modifier formula type: " + stat.FormulaType);


            Debug.Log("Orig: " + orig + ", StatModifier: " + stat.Key + ", specifiers: " + specifiers.JoinString(";") + "\nResult: " + val);

            return val;
        }

        /// <summary>
        /// Multiplicative: orig 10 with modifiers 0.5 and -0.2 gives 10 * (1 + 0.3) = 13, and a
        /// total below -1 clamps the factor to 0. Additive: orig plus the modifier sum.
        /// Exponential: orig times the product of (1 + v), so 0.5 and 0.5 give a factor of 2.25.
        /// Any other formula type throws.
        /// </summary>
        public float ApplyModifiers(float orig, MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers = null)
        {
            if (stat.FormulaType == StatFormulaType.Multiplicative)
            {
                return orig * Mathf.Max(0f, 1f + GetModifiersMultiplierAdditive(entity, stat, specifiers));
            }
            else if (stat.FormulaType == StatFormulaType.Additive)
            {
                return orig + GetModifiersMultiplierAdditive(entity, stat, specifiers);
            }
            else if (stat.FormulaType == StatFormulaType.Exponential)
            {
                return orig * GetModifiersMultiplierExponential(entity, stat, specifiers);
            }
            else
                throw new LoggedException("Unknown stat modifier formula type: " + stat.FormulaType);
        }

        /// <summary>
        /// Returns the global modifiers followed by those stored for the given unit, or only the
        /// global ones if the unit has no store.
        /// </summary>
        public IEnumerable<StatModifierInstance> GetAllGlobalAndMechModifiers(Unit mech)
        {
            var mechMods = entityModifiers.GetOrDefault(mech)?.GetAllModifiers() ??
                new List<StatModifierInstance>();

            return globalModifiers.GetAllModifiers().Concat(mechMods);
        }



        // INTERNAL

        protected float GetModifiersSum(MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers = null)
        {
            // Plain sum of matching modifier values, used by the debug logging.
            return GetModifiersAggregate(entity, stat, 0f, (x, y) => x + y, specifiers);
        }

        protected float GetModifiersMultiplierAdditive(MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers = null)
        {
            return GetModifiersAggregate(entity, stat, 0f, (x, y) => x + y, specifiers);
        }

        protected float GetModifiersMultiplierExponential(MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers = null)
        {
            // Starts at 1 and multiplies by (1 + value) for each modifier, then clamps at 0:
            // modifiers -0.5 and -0.5 give 0.25, and a single -1.5 would give -0.5, clamped to 0.
            return Mathf.Max(GetModifiersAggregate(entity, stat, 1f, (x, y) => x * (1f + y), specifiers), 0f);
        }

        /// <summary>
        /// Folds in global modifiers and then entity modifiers with the empty specifier, then does
        /// the same under each passed specifier that is not none. Modifiers stored under a
        /// specifier count only when that specifier is passed.
        /// </summary>
        protected float GetModifiersAggregate(MapEntity entity, StatModifierType stat, 
            float startVal, Func<float, float, float> aggFunc, IEnumerable<string> specifiers = null)
        {
            float val = startVal;
            DoAggregate(ref val, GetModifiers(null, stat, ""), aggFunc);
            if (entity != null)
                DoAggregate(ref val, GetModifiers(entity, stat, ""), aggFunc);
            if (specifiers != null)
            {
                foreach (var item in specifiers)
                {
                    if (StatModifierInstance.IsNone(item))
                        continue;

                    DoAggregate(ref val, GetModifiers(null, stat, item), aggFunc);
                    if (entity != null)
                    {
                        DoAggregate(ref val, GetModifiers(entity, stat, item), aggFunc);
                    }
                }
            }

            return val;
        }

        protected void SetModifier(MapEntity entity, StatModifierInstance instance)
        {
            // Global instances always go to the global store, whatever entity the caller passed.
            entity = instance.IsGlobal ? null : entity;
            var target = entity == null ? globalModifiers : entityModifiers.GetOrAddNew(entity);
            target.SetModifier(instance);
            if (debugModifiers)
            {
                Debug.Log("Added modifier " + instance.identifier + " " + instance.value + " to " + entity?.DebugName);
                Debug.Log("Current value: " + GetModifiersSum(entity, instance.stat, new List<string> { instance.specifier }));
            }
        }

        protected void RemoveModifier(MapEntity entity, StatModifierInstance instance)
        {
            entity = instance.IsGlobal ? null : entity;
            var target = entity == null ? globalModifiers : entityModifiers.GetOrDefault(entity);
            if (target == null)
                return;

            target.RemoveModifier(instance.stat, instance.specifier, instance.identifier);
            // The global store is kept even when empty; only entity stores are dropped.
            if (entity != null && target.StatCount == 0)
                entityModifiers.Remove(entity);

            if (debugModifiers)
            {
                Debug.Log("Removed modifier " + instance.identifier + " from " + entity?.DebugName);
                Debug.Log("Current value: " + GetModifiersSum(entity, instance.stat, new List<string> { instance.specifier }));
            }
        }

        protected void DoAggregate(ref float val, IEnumerable<StatModifierInstance> instances, Func<float, float, float> aggFunc)
        {
            // A missing stat or specifier gives null, which adds nothing.
            if (instances == null)
                return;

            foreach (var item in instances)
                val = aggFunc(val, item.value);
        }
    }


}
