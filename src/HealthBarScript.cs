/*
 * Shows a slider bar for a health component's percentage, tinted with that component's bar colour.
 * CreateObject instantiates the prefab under a parent and calls Initialize, which subscribes to
 * the health-changed event; OnDestroy unsubscribes. The bar removes itself whenever health reaches
 * full.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo {
	public class HealthBarScript : MonoBehaviour {
		[SerializeField] private Slider healthSlider = default;
		[SerializeField] private Image fillImage = default;

		protected MapEntityComponentHealth healthComp;

		protected virtual void OnDestroy() {
			if(healthComp != null) {
				healthComp.onHealthChanged -= HealthChanged;
			}
		}

		public static HealthBarScript CreateObject(MapEntityComponentHealth healthComp, Transform parent, Vector3 localPosition) {
			HealthBarScript prefab = ResourceLoader<HealthBarScript>.GetResource("Prefabs/Markers", "HealthBarPrefab");
			HealthBarScript obj = Instantiate(prefab);
			obj.name = healthComp.MapEntity.Name + "-health";
			obj.transform.SetParent(parent);
			// SetParent keeps the world transform by default, which can change the local scale, so
			// the prefab's scale is copied back.
			obj.transform.localScale = prefab.transform.localScale;
			obj.transform.localPosition = localPosition;
			obj.Initialize(healthComp);
			return obj;
		}

		public void Initialize(MapEntityComponentHealth healthComp) {
			this.healthComp = healthComp;
			fillImage.color = healthComp.HealthBarColor;
			healthComp.onHealthChanged += HealthChanged;
			// The first call sets the starting value, so a bar made for an unhurt entity is
			// destroyed at once.
			HealthChanged();
		}

		protected virtual void HealthChanged() {
			// Destroy only takes effect at the end of the frame, so the slider is still updated
			// below.
			if(healthComp.HealthPercent >= 1) {
				Destroy(gameObject);
			}
			healthSlider.value = healthComp.HealthPercent;
		}
	}
}
