/*
 * Drives a repeating flicker cycle: a steady full-strength delay, a fade down to minStrength over
 * half of flickerTime, an off period held at minStrength, then a fade back up over the other half.
 * Every duration is rolled again at the start of each cycle. Update samples the cycle, hands the
 * 0–1 strength to SetLightVal for subclasses to apply, then advances time. Disabling restores full
 * strength.
 */
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Used for making things flicker. Extend for specific uses
    /// </summary>
    public class FlickeringBase : MonoBehaviour
    {
        [SerializeField]
        protected float delayMin;
        [SerializeField]
        protected float delayMax = 3.0f;
        [SerializeField]
        protected float flickerTimeMin = 0.1f;
        [SerializeField]
        protected float flickerTimeMax = 0.3f;
        [SerializeField]
        protected float offTimeMin;
        [SerializeField]
        protected float offTimeMax;
        [SerializeField]
        protected float minStrength = 0.3f;

        protected float time;
        protected float flickerTime;
        protected float delayTime;
        protected float offTime;
        protected bool initialized;

        protected virtual void OnEnable()
        {
            // Initialize runs only on the first enable, so subclasses capture their full-strength
            // values once. Later enables just restart the cycle.
            if(!initialized)
            {
                Initialize();
                initialized = true;
            }
            StartLoop();
        }

        protected virtual void Update()
        {
            var value = GetTimeValue();
            SetLightVal(value);
            AdvanceTime();
        }

        protected virtual void OnDisable()
        {
            // Puts the light back to full strength so a disabled flicker does not stay dimmed.
            SetLightVal(1.0f);
        }

        protected virtual void Initialize() { }

        protected virtual void SetLightVal(float val) { }

        protected void StartLoop()
        {
            time = 0.0f;
            flickerTime = Random.Range(flickerTimeMin, flickerTimeMax);
            delayTime = Random.Range(delayMin, delayMax);
            offTime = Random.Range(offTimeMin, offTimeMax);
        }

        protected void AdvanceTime()
        {
            // Time advances by simulation frame time, with negative values treated as zero, so the
            // flicker holds still while that time is not moving.
            time += TimeManager.SimulationFrameTime > 0 ? TimeManager.SimulationFrameTime : 0;
            // Once the whole cycle has passed, a new one is rolled. For example, delay 2, flicker
            // 0.2 and off 0 give a 2.2 cycle.
            if(time > delayTime + flickerTime + offTime)
                StartLoop();
        }

        // Returns the % the light should be on between 0 and 1
        protected float GetTimeValue()
        {
            if (time < delayTime)
                return 1.0f;

            var halfTime = flickerTime / 2.0f;
            var fadeInEndTime = delayTime + halfTime;

            // Example: with delayTime 2 and flickerTime 0.2, halfTime is 0.1. At time 2.05 the
            // factor is (2.1 - 2.05) / 0.1 = 0.5, halfway between minStrength and 1, falling
            // toward minStrength.
            if (time < fadeInEndTime)
                return Mathf.Lerp(minStrength, 1.0f, (fadeInEndTime - time) / halfTime);

            if (time < fadeInEndTime + offTime)
                return minStrength;

            return Mathf.Lerp(minStrength, 1.0f, (time - fadeInEndTime - offTime) / halfTime);
        }
    }
}
