/*
 * Keeps a string-keyed registry of scene GameObjects so code can find them without a direct
 * reference, and several objects may share a key. The singleton is created on first access as a
 * new GameObject.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class GameObjRefManager : MonoBehaviour
    {
        private static GameObjRefManager _instance;
        public static GameObjRefManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("RefManager").AddComponent<GameObjRefManager>();
                }
                return _instance;
            }
        }

        public const string KeyHackableResource = "hack-res";

        protected Dictionary<string, HashSet<GameObject>> refs = new Dictionary<string, HashSet<GameObject>>();

        public void AddRef(string key, GameObject objRef)
        {
            // Each key holds a set, so registering the same object twice under one key keeps a
            // single entry.
            refs.GetOrAddNew(key).Add(objRef);
        }

        public GameObject GetRef(string key)
        {
            var hashedSet = refs.GetOrDefault(key);

            if (hashedSet == null)
            {
                return null;
            }
            // With several objects under a key, the one returned is whichever the set enumerates
            // first.
            return hashedSet.FirstOrDefault();
        }

        public T GetRef<T>(string key) where T : Component
        {
            var obj = GetRef(key);
            if (obj is null)
            {
                return default;
            }
            return obj.GetComponent<T>();
        }

        public IEnumerable<GameObject> GetRefs(string key)
        {
            // Returns null rather than an empty sequence for an unregistered key, and the typed
            // overload keeps that.
            return refs.GetOrDefault(key);
        }

        public IEnumerable<T> GetRefs<T>(string key) where T : Component
        {
            var objs = GetRefs(key);
            if (objs == null)
            {
                return null;
            }
            // Objects without a T component yield null entries, since GetComponent returns null
            // for them.
            return objs.Select(x => x.GetComponent<T>());
        }
    }
}
