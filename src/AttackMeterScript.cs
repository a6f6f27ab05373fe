/*
 * Draws an enemy-attack timeline: a progress bar tracks the time manager's threat time against a
 * fixed maximum, with a marker along the bar for each scheduled attack time. Initialize sets the
 * time source, builds the markers in time order and hooks TimePassed to the pubsub timePassed
 * event. From then on, TimePassed advances the bar and removes markers whose time has been
 * reached.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class AttackMeterScript : MonoBehaviour
    {
        [SerializeField]
        private WidgetProgressBar progressBar = null;
        [SerializeField]
        private Transform markersParent = null;
        [SerializeField]
        private TextMeshProUGUI landingNumText = null;

        protected float maxTime;
        /// <summary>
        /// Pairs of event time and marker, kept earliest first so TimePassed only has to look at
        /// the front.
        /// </summary>
        protected Queue<KeyValuePair<float, GameObject>> indicators = new Queue<KeyValuePair<float, GameObject>>();

        protected TimeManager timeManager;

        public void Initialize(TimeManager timeManager, IEnumerable<float> times, float maxTime, int landingNum, int threatLevel)
        {
            this.timeManager = timeManager;
            // Removing the handler before adding it keeps a single subscription when Initialize is
            // called again on the same meter.
            SystemsManager.Instance.PubsubManager.timePassed -= TimePassed;
            SystemsManager.Instance.PubsubManager.timePassed += TimePassed;

            while (indicators.Count > 0)
            {
                DestroyNextIndicator();
            }
            this.maxTime = maxTime;
            indicators = new Queue<KeyValuePair<float, GameObject>>();
            // Sorting ascending is what lets the queue be drained from the front; times that yield
            // no marker are left out of the queue entirely.
            foreach (var i in times.OrderBy(x => x))
            {
                var obj = CreateIndicator(i);
                if (obj != null)
                {
                    indicators.Enqueue(new KeyValuePair<float, GameObject>(i, obj));
                }
            }
            progressBar.Value = timeManager.ThreatTime / maxTime;
            landingNumText.text = TextUtils.GetText("hud.enemy-meter.landingnum", landingNum);
            gameObject.SetActive(DebugSettings.Instance.showAttackBar);
        }

        protected GameObject CreateIndicator(float eventTime)
        {
            // Markers are placed by fraction of maxTime: with maxTime 100, an event at 40 anchors
            // at x 0.4, while one at 120 clamps to 1 and is skipped by the check below.
            float percPos = UnityEngine.Mathf.Clamp(eventTime / maxTime, 0, 1);
            if (percPos > 0.99f)
            {
                return null;
            }
            var newGo = Infrastructure.Utils.InstantiateChild(Infrastructure.ResourceLoader<GameObject>.GetResource("Prefabs/UI", "AttackMarkerHudPrefab", false), markersParent);

            var rectTrans = (RectTransform)newGo.transform;

            var v2 = new Vector2(percPos, 0.5f);
            rectTrans.anchorMax = v2;
            rectTrans.anchorMin = v2;
            // Anchor min and max are set to the same point, so a zero anchored position centres
            // the marker on that fraction of the parent's width.
            rectTrans.anchoredPosition = Vector3.zero;

            return newGo;
        }

        protected void TimePassed(float deltaTime, float unscaledTime)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            progressBar.Value = Mathf.Clamp(timeManager.ThreatTime / maxTime, 0, 1);

            while (indicators.Count > 0 && indicators.Peek().Key < timeManager.ThreatTime)
            {
                DestroyNextIndicator();
            }
        }

        protected void DestroyNextIndicator() {
             Destroy(indicators.Dequeue().Value);
        }

        private void OnDestroy()
        {
            if (PubsubManager.InstanceWithoutCreate != null)
            {
                PubsubManager.InstanceWithoutCreate.timePassed -= TimePassed;
            }
        }
    }
}
