/*
 * Micro-benchmarks for collection lookups and small data layouts. Every frame Update rebuilds
 * 50,000-entry int and string HashSets and Dictionaries, using strings prepared once in Start,
 * then performs fixed and random lookups. TestConnectionPerf times creating, changing, counting
 * and comparing four-slot connection values stored either as a bool array in a class or as bits of
 * a byte in a struct; TestOperationsTime and TestVectorMagnitude time a bounds-check loop and
 * different ways of reading transform.position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;

public class TestPerfGeneral : MonoBehaviour
{
    public int iterations;

    /// <summary>
    /// Sizes every collection built in Update and the strs cache; indices such as 16666 must stay
    /// below it.
    /// </summary>
    private const int count = 50000;
    private string[] strs = new string[count];

    void Start()
    {
        //have to generate it beforehand so gc doesn't mess with our speed test (memory cost).
        for (int i = 0; i < count; i++)
        {
            strs[i] = i.ToString();
        }
    }
    
    void Update()
    {
        
        var intSet = new HashSet<int>();
        for (int i = 0; i < count; i++)
        {
            intSet.Add(i);
        }

        // Results are folded into sink so the lookups have a consumer, though sink is never read
        // afterwards.
        bool sink = intSet.Contains(10000);
        

        var intDict = new Dictionary<int, bool>();
        for (int i = 0; i < count; i++)
        {
            intDict[i] = true;
        }
            
            sink ^= intDict.ContainsKey(12500);
            
            var stringSet = new HashSet<string>();
            for (int i = 0; i < count; i++)
            {
                stringSet.Add(strs[i]);
            }
            
            sink ^= stringSet.Contains(strs[16666]);
            
            var stringDict = new Dictionary<string, bool>();
            for (int i = 0; i < count; i++)
            {
                stringDict[strs[i]] = true;
            }    
            
            sink ^= stringDict.ContainsKey(strs[16666]);
            
            for (int i = 0; i < count; i++)
            {
                // The int overload of Random.Range excludes its maximum, so j lies in 0..49999 and
                // every lookup hits an existing key.
                int j = UnityEngine.Random.Range(0, count);
                sink ^= intSet.Contains(j);
            }
            
            for (int i = 0; i < count; i++)
            {
                int j = UnityEngine.Random.Range(0, count);
                sink ^= intDict.ContainsKey(j);
                // Every key already exists from the earlier loop, so this assignment overwrites
                // values without growing the dictionary.
                stringDict[strs[i]] = true;
            }
    }
    
    /// <summary>
    /// The self-referencing constraint lets Add and Remove return the concrete type, so
    /// TestConnectionPerf handles class and struct implementations through T alike.
    /// </summary>
    public interface ITestConnectionsPerf<T> where T: ITestConnectionsPerf<T>
    {
        bool IsOn(int index);
        bool IsEq(T other);

        T Add(int index);
        T Remove(int index);
    }

    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    public class TestAttribute : Attribute
    {
        
    }

    /// <summary>
    /// Empty types forming small hierarchies: c1 implements i1, c2 implements i2 and i1, and cc2
    /// derives from cc1, which carries TestAttribute.
    /// </summary>
    public interface i1
    {
        
    }
    
    public interface i2
    {
        
    }
    
    public class c1 : i1
    {
        
    }

    public class c2 : i2, i1
    {
        
    }

    [TestAttribute]
    public class cc1
    {
        
    }

    public class cc2 : cc1
    {
    }
    
    /// <summary>
    /// Reference type holding four slots; Add and Remove mutate the shared array and return the
    /// same instance, and indices outside 0..3 throw IndexOutOfRangeException.
    /// </summary>
    public class BoolConn : ITestConnectionsPerf<BoolConn>
    {
        public bool[] b = new bool[4];
        public bool IsOn(int index)
        {
            return b[index];    
        }
            
        public bool IsEq(BoolConn other)
        {
            for (int i = 0; i < b.Length; i++)
            {
                if (b[i] != other.b[i])
                {
                    return false;
                }
            }

            return true;
        }

        public BoolConn Add(int index)
        {
            b[index] = true;
            return this;
        }

        public BoolConn Remove(int index)
        {
            b[index] = false;
            return this;
        }
    }

    /// <summary>
    /// Packs connections as bits: starting from 0, Add(2) gives 0b100, Add(1) then gives 0b110,
    /// Remove(2) leaves 0b010, and bits above index 7 are dropped by the byte cast. Being a struct,
    /// the returned value is a copy that callers must store back, as TestConnectionPerf does.
    /// </summary>
    public struct ByteConn : ITestConnectionsPerf<ByteConn>
    {
        public byte b;
        
        public bool IsOn(int index)
        {
            return (b & (1 << index)) != 0;
        }
            
        public bool IsEq(ByteConn other)
        {
            return b == other.b;
        }

        public ByteConn Add(int index)
        {
            b = (byte)(b | (1 << index));
            return this;
        }

        public ByteConn Remove(int index)
        {
            b = (byte)(b & ~(1 << index));
            return this;
        }
    }

    /// <summary>
    /// locs needs at least iterations entries, and for BoolConn each must be 0..3. The stopwatch is
    /// reset between the four phases so each log shows only its own phase.
    /// </summary>
    private void TestConnectionPerf<T>(string name, int[] locs) where T : ITestConnectionsPerf<T>, new()
    {
        T[] arr = new T[iterations];
        
        var st = new Stopwatch();
        
        st.Start();
        for (int i = 0; i < iterations; i++)
        {
            arr[i] = (new T()).Add(locs[i]);
        }
        st.Stop();
        Debug.Log(name + " creatuib: " + st.ElapsedMilliseconds);
        st.Reset();
        
        st.Start();
        for (int i = 0; i < iterations; i++)
        {
            // Each entry starts with only bit locs[i]; adding 1 then removing locs[i] leaves only
            // bit 1 set, or nothing when locs[i] is 1.
            arr[i] = arr[i].Add(1);
            arr[i] = arr[i].Remove(locs[i]);
        }
        st.Stop();
        Debug.Log(name + " add/remove : " + st.ElapsedMilliseconds);
        
        
        long total = 0;
        st.Reset();
        st.Start();
        foreach (var t in arr)
        {
            // Since only slots 0..3 are checked, total ends equal to the number of entries whose
            // locs value is not 1.
            for (int i = 0; i < 4; i++)
            {
                if (t.IsOn(i))
                {
                    total++;
                }
            }
        }
        st.Stop();
        Debug.Log(name + " count : " + st.ElapsedMilliseconds + " / total: " + total);
        total = 0;
        
        st.Reset();
        st.Start();
        // Compares every entry with the first one, so iterations must be at least 1.
        var comp = arr[0];
        foreach (var t in arr)
        {
            if (comp.IsEq(t))
            {
                total++;
            }
        }
        st.Stop();
        Debug.Log(name + " compare : " + st.ElapsedMilliseconds + " / total: " + total);
    }
    
    private void TestOperationsTime()
    {
        var sw = new System.Diagnostics.Stopwatch();

        var maxX = 100;
        var maxY = 500;
        int x = 0;
        
        sw.Start();
        for (int i = 0; i <= iterations; ++i)
        {
            for (int j = 0; j <= iterations; ++j)
            {
                // Counts pairs with i in 1..99 and j in 1..499; with iterations = 1000 the loops
                // run 1001 x 1001 times and x ends at 99 x 499 = 49,401.
                if (i > 0 && j > 0 && i < maxX && j < maxY)
                {
                    x++;
                }
            }
        }

        sw.Stop();
        Debug.LogFormat($"Count: {x} of {iterations * iterations} - time : {sw.ElapsedTicks / 10000f}");
    }
    
    void TestVectorMagnitude()
    {
        float z = 0;
        // The three loops read position through transform each time, through a cached Transform
        // reference, and from a Vector3 copied once; summing into z and logging it gives each loop
        // a used result. Times are realtimeSinceStartup differences in seconds, shown multiplied
        // by 1000.
        float time = Time.realtimeSinceStartup;
        for (int i = 0; i < iterations; i++)
        {
            z += transform.position.x;
        }
        float time1 = Time.realtimeSinceStartup - time;
        Debug.Log("magAvg: " + z);
        
        time = Time.realtimeSinceStartup;
        z = 0;
        
        var t = transform;
        for (int i = 0; i < iterations; i++)
        {
            z += t.position.x;
        }
        float time2 = Time.realtimeSinceStartup - time;
        Debug.Log("magAvg: " + z);
        
        time = Time.realtimeSinceStartup;
        z = 0;

        var p = t.position;
        
        for (int i = 0; i < iterations; i++)
        {
            z += p.x;
        }
        float time3 = Time.realtimeSinceStartup - time;
        Debug.Log("magAvg: " + z);
        
        
        Debug.LogFormat("{0} iterations\nmagnitude miliseconds: {1}\nsqrMagnitude miliseconds: {2}\nAdding: {3}", iterations.ToString("#,##0"), time1 * 1000, time2 * 1000, time3 * 1000);
    }
}
