/*
 * Gives each key object its own RandomBoolWithMemory, created on first use, so repeated chance
 * rolls for the same key share that roller's memory.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class BoolWithMemoryManager : MonoBehaviour
    {
        /// <summary>
        /// Entries are never removed here, so every key passed in stays referenced.
        /// </summary>
        private Dictionary<object, Infrastructure.RandomBoolWithMemory> randomPerObj = new Dictionary<object, Infrastructure.RandomBoolWithMemory>();
        private static BoolWithMemoryManager _instance;

        public static BoolWithMemoryManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The first access creates a new GameObject and adds this component to it.
                    _instance = new GameObject("LootDropChanceManager").AddComponent<BoolWithMemoryManager>();
                }

                return _instance;
            }
        }

        public static bool GetBool(object obj, float chance)
        {
            return Instance.GetBoolInternal(obj, chance);
        }

        private bool GetBoolInternal(object obj, float chance)
        {
            if (!randomPerObj.ContainsKey(obj))
                randomPerObj[obj] = new Infrastructure.RandomBoolWithMemory();
            return randomPerObj[obj].GetBool(chance);
        }
    }
}
