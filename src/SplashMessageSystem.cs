/*
 * Shows splash messages one at a time, highest priority first, each played by an IEnumerator that
 * Simulate advances by one step per call. Simulate stores its time values for those coroutines and
 * steps the current splash until it ends. Otherwise it takes the highest-priority queued splash
 * and drops it if its isStillActive check now fails. Single splashes fade in, stay and fade out.
 * Unlock splashes show a milestone banner and then, one after another, a banner for each unlock in
 * the modifier set. Initialize must run before unlock splashes, which use the audio names it sets.
 */
using Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class SplashMessageSystem : MonoBehaviour
    {
        public static SplashMessageSystem Instance { get; protected set; }

        /// <summary>
        /// Higher values are shown first. Milestones and unlocks rank below default notifications.
        /// </summary>
        public const int PriorityDefaultNotification = 5;
        public const int PriorityDefaultWarning = 10;
        public const int PriorityDefaultCriticalWarning = 20;
        public const int PriorityMilestone = 0;
        public const int PriorityUnlock = 1;

        [SerializeField] private Transform splashesParent = null;

        protected SplashInstance currentSplash;
        /// <summary>
        /// Stored by Simulate so the running coroutine reads the latest values on each step.
        /// </summary>
        protected float deltaTime, unscaledTime;
        protected string milestoneAudio;
        protected string unlockAudio;

        protected List<SplashInstance> queuedSplashes = new List<SplashInstance>();

        public void Initialize()
        {
            Instance = this;
            milestoneAudio = "splash-unlock-title";
            unlockAudio = "splash-unlock-specific";
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            this.deltaTime = deltaTime;
            this.unscaledTime = unscaledTime;    
            if (currentSplash != null)
            {
                // The first step runs on the call after selection and stops at the leading yield,
                // so the prefab appears one call later.
                if (!currentSplash.showCoroutine.MoveNext())
                    currentSplash = null;        
            }
            else if (queuedSplashes.Count > 0)
            {
                int bestIndex = 0;
                currentSplash = queuedSplashes[0];
                for (int i = 1; i < queuedSplashes.Count; i++)
                {
                    var splash = queuedSplashes[i];
                    // The strict comparison keeps the earliest queued splash among equal
                    // priorities. Priorities 5, 10, 10 pick index 1.
                    if (splash.priority > currentSplash.priority)
                    {
                        bestIndex = i;
                        currentSplash = splash;
                    }
                }
                queuedSplashes.RemoveAt(bestIndex);
                // isStillActive is checked only here, at selection. A dropped splash leaves the
                // slot empty until the next call.
                if (currentSplash.isStillActive != null && !currentSplash.isStillActive())
                    currentSplash = null;
            }
        }

        public void ShowUnlockSplash(string title, string text, ModifierSet modifiers = null)
        {
            queuedSplashes.Add(CreateSplashEvent(UnlockSplashEvent(title, text, modifiers), PriorityUnlock));
        }

        public void ShowWarningSplash(string title, string text, string audio, int priority = PriorityDefaultWarning, Func<bool> isStillActive = null)
        {
            queuedSplashes.Add(CreateSplashEvent(SingleSplashEvent(title, text, audio, "WarningSplashPrefab"), priority, isStillActive));
        }

        public void ShowMilestoneSplash(string title, string text, string audio)
        {
            queuedSplashes.Add(CreateSplashEvent(SingleSplashEvent(title, text, audio, "MilestoneSplashPrefab"), PriorityMilestone));
        }

        public void ShowNotificationSplash(string title, string text, string audio, int priority = PriorityDefaultNotification)
        {
            queuedSplashes.Add(CreateSplashEvent(SingleSplashEvent(title, text, audio, "MilestoneSplashPrefab"), priority));
        }

        protected SplashInstance CreateSplashEvent(IEnumerator method, int priority, Func<bool> isStillActive = null)
        {
            return new SplashInstance { showCoroutine = method, priority = priority, isStillActive = isStillActive };
        }

        protected IEnumerator SingleSplashEvent(string title, string text, string audio, string prefab)
        {
            // Defers creating the splash until the next Simulate step.
            yield return null;

            SplashMessageScript script = Utils.InstantiateChild<SplashMessageScript>(ResourceLoader<SplashMessageScript>.GetResource("Prefabs/UI/Slabs", prefab), splashesParent);
            script.Initialize(title, text);
            AudioManager.PlayClipAtCamera(audio);

            // Appear, stay and disappear durations are read from config when each splash starts.
            float appearTime = GameConfig.Config.GetValue<float>("display.splash.appear-time");
            float disappearTime = GameConfig.Config.GetValue<float>("display.splash.disappear-time");
            float stayTime = GameConfig.Config.GetValue<float>("display.splash.stay-time-warning");

            float time = appearTime;
            float origTime = appearTime;
            while (time > 0)
            {
                // Time counts down only while the game is not paused, by the unscaledTime value
                // Simulate last stored. The alpha is still set while paused.
                if (!SystemsManager.Instance.TimeManager.IsPaused)
                    time -= unscaledTime;
                // Alpha rises from 0 toward 1 as time runs out. With an appear time of 0.5 and 0.1
                // per step, alpha is 0.4 after two steps.
                script.Alpha = 1 - (time / origTime);
                yield return null;
            }
            time = stayTime;
            while (time > 0)
            {
                if (!SystemsManager.Instance.TimeManager.IsPaused)
                    time -= unscaledTime;
                yield return null;
            }

            time = disappearTime;
            origTime = disappearTime;
            while (time > 0)
            {
                if (!SystemsManager.Instance.TimeManager.IsPaused)
                    time -= unscaledTime;
                // Alpha falls from 1 toward 0, the reverse of the fade-in.
                script.Alpha = time / origTime;
                yield return null;
            }
            Destroy(script.gameObject);
        }

        protected IEnumerator UnlockSplashEvent(string title, string text, ModifierSet modifiers)
        {
            yield return null;

            SplashMessageScript script = Utils.InstantiateChild<SplashMessageScript>(ResourceLoader<SplashMessageScript>.GetResource("Prefabs/UI/Slabs", "MilestoneSplashPrefab"), splashesParent);
            script.Initialize(title, text);
            // Plays milestoneAudio from Initialize, since this path takes no audio argument.
            AudioManager.PlayClipAtCamera(milestoneAudio);

            float appearTime = GameConfig.Config.GetValue<float>("display.splash.appear-time");
            float disappearTime = GameConfig.Config.GetValue<float>("display.splash.disappear-time");
            float unlockStayTime = GameConfig.Config.GetValue<float>("display.splash.stay-time-unlock-specific");
            float milestoneStayTime = GameConfig.Config.GetValue<float>("display.splash.stay-time-unlock-main");

            float origTime = appearTime;
            float time = origTime;
            while (time > 0)
            {
                if (!SystemsManager.Instance.TimeManager.IsPaused)
                    time -= unscaledTime;
                script.Alpha = 1 - (time / origTime);
                yield return null;
            }
            time = milestoneStayTime;
            while (time > 0)
            {
                if (!SystemsManager.Instance.TimeManager.IsPaused)
                    time -= unscaledTime;
                yield return null;
            }

            // Without unlocks only the milestone banner shows. The main banner stays at full alpha
            // until every unlock banner has played, then is removed without fading.
            if (modifiers != null && modifiers.Unlocks != null && modifiers.Unlocks.Unlocks != null)
            {
                foreach(UnlockRequiringType unlock in modifiers.Unlocks.Unlocks)
                {
                    SplashMessageScript unlockScript = Utils.InstantiateChild<SplashMessageScript>(ResourceLoader<SplashMessageScript>.GetResource("Prefabs/UI/Slabs", "UnlockSplashPrefab"), splashesParent);
                    unlockScript.Initialize(TextUtils.GetText("unlocks.splash-title-format", unlock.UnlockTypeName, unlock.Name),
                        TextUtils.GetText("unlocks.splash-text-format", unlock.UnlockTypeName, unlock.Name));
                    AudioManager.PlayClipAtCamera(unlockAudio);

                    for (int step = 0; step < 3; step++)
                    {
                        // Step 0 fades in over appearTime, step 1 holds for unlockStayTime, and
                        // step 2 fades out over disappearTime.
                        origTime = (step == 0 ? appearTime : (step == 1 ? unlockStayTime : disappearTime));
                        time = origTime;
                        while (time > 0)
                        {
                            if (!SystemsManager.Instance.TimeManager.IsPaused)
                                time -= unscaledTime;
                            if (step == 0 || step == 2)
                            {
                                // At step 0 the ratio is inverted so alpha rises; at step 2 it is
                                // kept so alpha falls.
                                float alpha = time / origTime;
                                if (step == 0)
                                    alpha = 1 - alpha;
                                unlockScript.Alpha = alpha;
                            }
                            yield return null;
                        }
                    }

                    Destroy(unlockScript.gameObject);
                }
            }

            Destroy(script.gameObject);
        }

        public class SplashInstance
        {
            public IEnumerator showCoroutine;
            /// <summary>
            /// Stored as a float but filled from the int priorities.
            /// </summary>
            public float priority;
            public Func<bool> isStillActive;
        }
    }
}
