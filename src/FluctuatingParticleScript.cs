/*
 * Alternates a particle system between running and stopped periods of random length. Each enable
 * starts at a random point within one on/off cycle, optionally with a random yaw.
 */
using UnityEngine;
using System.Collections;

namespace RalsaNo
{
    /// <summary>
    /// Controls a particle effect to have semi-random time up and time down
    /// </summary>
    public class FluctuatingParticleScript : MonoBehaviour
    {
        [SerializeField] private ParticleSystem smokeSystem;
        [Tooltip("Minimum time to stay off between activations")]
        [SerializeField] private float delayMin = 240.0f;
        [Tooltip("Maximum time to stay off between activations")]
        [SerializeField] private float delayMax = 360.0f;
        [Tooltip("Minimum time to stay on after activating")]
        [SerializeField] private float smokeTimeMin = 40.0f;
        [Tooltip("Maximum time to stay on after activating")]
        [SerializeField] private float smokeTimeMax = 80.0f;
        [Tooltip("If true, will give a random rotation to the particle sysem when enabled")]
        [SerializeField] private bool randomRotation;

        float smokeTime;
        float delayTime;

        void OnEnable()
        {
            if (randomRotation)
                smokeSystem.transform.localEulerAngles = new Vector3(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
            StartCoroutine(SmokeCoroutine());
        }

        IEnumerator SmokeCoroutine()
        {
            StartLoop();
            // startTime is a random point in a cycle laid out as delay first, then smoke. For
            // example, smokeTime 60, delayTime 300 and startTime 330 give curTime 30.
            var startTime = Random.Range(0, smokeTime + delayTime);
            var curTime = Mathf.Max(0, startTime - delayTime);

            if(curTime > 0)
            {
                // Pre-runs the system so it looks like it has already been smoking. In the example
                // it simulates 30 seconds before playing.
                smokeSystem.Simulate(smokeTime - curTime, true);
                smokeSystem.Play();
            }
            // From here, smokeTime and delayTime hold only what remains of the first cycle. In the
            // 330 example they are 30 smoking, then 300 stopped. With startTime 100 they are 0
            // smoking, then 100 stopped.
            smokeTime = curTime;
            delayTime = Mathf.Min(startTime, delayTime);

            while (true)
            {
                yield return new WaitForSeconds(smokeTime);
                smokeSystem.Stop();
                yield return new WaitForSeconds(delayTime);
                smokeSystem.Play();
                // Every cycle after the first rolls fresh durations.
                StartLoop();
            }
        }

        void StartLoop()
        {
            smokeTime = Random.Range(smokeTimeMin, smokeTimeMax);
            delayTime = Random.Range(delayMin, delayMax);
        }
    }
}
