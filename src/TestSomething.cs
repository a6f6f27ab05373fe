/*
 * Measures storing objects in EntityContainer and finding them by type. Start fills 99,999
 * containers through the plain list, and the first Space press fills a second array through the
 * type-indexed lists; both log elapsed seconds and the process working set. PerformAll times three
 * lookup strategies on one container with Perform.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class TestSomething : MonoBehaviour
{
    private int iterations = 99999;

    private class EntityContainer
    {
        /// <summary>
        /// Three stores: dict keeps one object per exact runtime type, a later add of the same type
        /// replacing it; dictList files each object under its runtime type and every base type and
        /// interface; list keeps all objects in insertion order.
        /// </summary>
        private Dictionary<Type, object> dict = new Dictionary<Type, object>();
        private Dictionary<Type, List<object>> dictList = new Dictionary<Type, List<object>>();
        private List<object> list = new List<object>();
        
        /// <summary>
        /// Calls getter 999,999 times and returns elapsed seconds, or -1 at the first result whose
        /// Count differs from expected.
        /// </summary>
        public float Perform<T>(Func<List<T>> getter, int expected)
        {
            var start = Time.realtimeSinceStartup;
            int iterations = 999999;

            for (int i = 0; i < iterations; i++)
            {
                var res = getter();
                if (res.Count != expected)
                {
                    Debug.LogError($"Expected {expected} but got {res.Count}");
                    return -1;
                }
            }
                
            return Time.realtimeSinceStartup - start;
        }

        public void AddObj(object o)
        {
            dict[o.GetType()] = o;
            AddToList(o);
            AddToDictList(o);
        }

        public void AddToList(object o)
        {
            list.Add(o);
        }

        /// <summary>
        /// Breadth-first walk of the type hierarchy; added stops a type from being queued twice
        /// when it is reachable by several paths. A string, for example, lands under String, Object
        /// and each interface GetInterfaces reports for String.
        /// </summary>
        public void AddToDictList(object o)
        {
            var t = o.GetType();

            Queue<Type> queue = new Queue<Type>();
            HashSet<Type> added = new HashSet<Type>();
            queue.Enqueue(t);
            added.Add(t);

            for (; queue.Count > 0;)
            {
                t = queue.Dequeue();
                
                
                var lst = dictList.GetOrAddNew(t);
                lst.Add(o);



                var baseType = t.BaseType;
                if (baseType != null && !added.Contains(baseType))
                {
                    queue.Enqueue(baseType);
                    added.Add(baseType);
                }

                foreach (var i in t.GetInterfaces())
                {
                    if (!added.Contains(i))
                    {
                        queue.Enqueue(i);
                        added.Add(i);
                    }
                }
            }
        }
        
        /// <summary>
        /// Linear scan building a new list on each call; subtypes match because IsAssignableFrom is
        /// checked against each object's runtime type.
        /// </summary>
        public List<T> GetObjectsOfType<T>()
        {
            var lst = new List<T>();
            foreach (var o in list)
            {
                if (typeof(T).IsAssignableFrom(o.GetType()))
                {
                    lst.Add((T)o);
                }
            }
            return lst;
        }
        
        /// <summary>
        /// Exact type match only, so the result has at most one element and misses subtypes.
        /// </summary>
        public List<T> GetObjectsOfType2<T>()
        {
            var lst = new List<T>();
            if (dict.ContainsKey(typeof(T)))
            {
                lst.Add((T)dict[typeof(T)]);
            }
            return lst;
        }

        public List<object> GetObjectsOfType3<T>()
        {
            if (dictList.ContainsKey(typeof(T)))
            {
                // Returns the stored list itself, so changes made by the caller alter the
                // container.
                return dictList[typeof(T)];
            }
            return new List<object>();
        }
    }

    private EntityContainer[] containers;
    private EntityContainer[] containers2;
    
    void Update()
    {
        // PerformAdd2 assigns containers2 before filling it, so only the first Space press runs
        // the benchmark.
        if (Input.GetKeyDown(KeyCode.Space) && containers2 == null)
        {
            PerformAdd2();
        }
    }
    
    void Start()
    {
        PerformAdd1();
    }
    
    private void PerformAll<T>(EntityContainer ec, string name, int expected)
    {
        var b = new MyStringBuilder();
        b.AddTextNextLine(name);
        b.AddTextNextLine("list: " + ec.Perform(ec.GetObjectsOfType<T>, expected));
        b.AddTextNextLine("dict no inheritance: " + ec.Perform(ec.GetObjectsOfType2<T>, expected));
        // GetObjectsOfType3 returns List<object>, so Perform infers object as its type argument
        // here.
        b.AddTextNextLine("dict with inheritance: " + ec.Perform(ec.GetObjectsOfType3<T>, expected));
        
        Debug.Log(b);
    }

    private void PerformAdd1()
    {
        var start = Time.realtimeSinceStartup;

        var containers = new EntityContainer[iterations];
        for (int i = 0; i < iterations; i++)
        {
            var container = new EntityContainer();
            containers[i] = container;
            container.AddToList(new RalsaNo.ItemType());
            container.AddToList("5");
        }
        var time = Time.realtimeSinceStartup - start;

        // WorkingSet64 is the whole process's physical memory in bytes, not just the containers.
        var memory = Process.GetCurrentProcess().WorkingSet64;
        
        Debug.Log("Add list: " + time);
        Debug.Log("Memory: " + memory);
    }
    
    private void PerformAdd2()
    {
        containers2 = new EntityContainer[iterations];
        
        var start = Time.realtimeSinceStartup;
        for (int i = 0; i < iterations; i++)
        {
            var container = new EntityContainer();
            containers2[i] = container;
            container.AddToDictList(new RalsaNo.ItemType());
            container.AddToDictList("5");
        }
        var time = Time.realtimeSinceStartup - start;
        
        var memory = Process.GetCurrentProcess().WorkingSet64;
        
        Debug.Log("Add dict list: " + time);
        Debug.Log("Memory: " + memory);
    }
}
