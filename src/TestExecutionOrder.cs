/*
 * Spawns five objects at start, each logging its Awake, Start, Update and a per-frame coroutine
 * step with the frame count, so the console shows the order in which Unity invokes these
 * callbacks.
 */
using System.Collections;
using UnityEngine;

public class TestExecutionOrder : MonoBehaviour
{
    void Start()
    {
        for (int i = 1; i <= 5; i++)
        {
            var obj = new GameObject("Obj " + i);
            obj.AddComponent<TestExecutionOrderObj>();
        }
    }
}

public class TestExecutionOrderObj : MonoBehaviour
{
    void Awake()
    {
        Log("Awake");
    }
    
    void Start()
    {
        Log("Start");
        StartCoroutine(CoroutineRun());
    }

    void Update()
    {
        Log("Update");
    }

    private IEnumerator CoroutineRun()
    {
        for(;;)
        {
            Log("Coroutine");
            // yield return null resumes the loop once per frame.
            yield return null;
        }
    }

    private void Log(string func)
    {
        Debug.LogFormat("{0} - {1} (frame {2}", func, name, Time.frameCount);
    }
}
