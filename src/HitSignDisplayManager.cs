/*
 * Puts a marker over each map object that carries a hit-sign type component, until a saved counter
 * of destroyed signs reaches maxHitSigns (3). The constructor marks the objects that already exist
 * and registers add and remove handlers. Each removal raises the counter, and Simulate, called
 * every tick, destroys all markers once the limit is reached. After that, nothing is added or
 * counted.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class HitSignDisplayManager {
		protected MapInstance map;
		protected MapScript mapScript;
		protected bool disabled;
		protected int maxHitSigns = 3;

		protected Dictionary<MapObject, GameObject> hitSigns = new Dictionary<MapObject, GameObject>();

		public HitSignDisplayManager(MapInstance map, MapScript mapScript) {
			this.map = map;
			this.mapScript = mapScript;
			// If the saved count already meets the limit, no handler is registered and no marker
			// is created.
			disabled = SystemsManager.Instance.GameState.gameStats.hitSignsDestroyed >= maxHitSigns;
			if(!disabled) {
				map.ObjectsManager.RegisterTypeComponentHandler<MapObjTypeComponentHitSign>(HitAdded, HitRemoved);

				foreach (var kvp in map.ObjectsManager.GetAllTypeComponentsOfType<MapObjTypeComponentHitSign>()) {
					hitSigns[kvp.Key] = CreateHitSign(kvp.Key);
				}
			}
		}

		public void Simulate(float deltaTime, float unscaledTime) {
			if (!disabled && SystemsManager.Instance.GameState.gameStats.hitSignsDestroyed >= maxHitSigns) {
				disabled = true;
				foreach(GameObject obj in hitSigns.Values) {
					GameObject.Destroy(obj);
				}
				hitSigns.Clear();
			}
		}

		protected void HitAdded(MapObject obj, MapObjTypeComponentHitSign hit) {
			if(disabled) {
				return;
			}
			GameObject hitSign = CreateHitSign(obj);
			if(hitSign != null) {
				hitSigns[obj] = hitSign;
			}
		}

		protected void HitRemoved(MapObject obj, MapObjTypeComponentHitSign hit) {
			if (disabled) {
				return;
			}
			// Every removal counts, even one whose object had no marker.
			SystemsManager.Instance.GameState.gameStats.hitSignsDestroyed++;
			hitSigns.Remove(obj);
		}

		protected GameObject CreateHitSign(MapObject obj) {
			// Returns null when the object has no entity script or the script has no
			// MonoBehaviour.
			GameObject body = mapScript.EntityScriptManager.GetMapEntityScript(obj)?.MonoBehaviour?.gameObject;
			if(body == null) {
				return null;
			}
			// The marker sits half a unit below the type's height; for example, a height of 2 puts
			// it 1.5 up from the prefab's local position.
			float height = obj.Type.Height - 0.5f;
			var result = Utils.InstantiateChild(ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "HitSignPrefab"), body.transform);
			result.transform.localPosition = result.transform.localPosition + Vector3.up * height;
			return result;
		}
	}
}
