/*
 * Holds one camera shake: its total duration, the time passed so far (starting at zero), and its
 * intensity at the start and end.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class ShakeData
    {
        public float duration;
        public float passedTime;
        public float startIntensity;
        public float endIntensity;

        public ShakeData(float duration, float startIntensity, float endIntensity)
        {
            this.duration = duration;
            this.startIntensity = startIntensity;
            this.endIntensity = endIntensity;
            this.passedTime = 0;
        }
    }

}
