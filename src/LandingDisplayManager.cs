/*
 * Animates a city touching down. The city hierarchy is built, dropped from a computed height to
 * zero while the camera shakes and a liftoff sound loops, and dust is spawned under city tiles.
 * AnimateLanding starts two coroutines that share the landingDone flag: the dust one waits on it
 * before stopping its particles. StopLanding undoes the pauses, camera lock and key capture that
 * the landing set up, then reports completion to the takeoff manager. Create or Initialize must
 * run first, since both coroutines read map and mapDisplay.
 */
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class LandingDisplayManager : MonoBehaviour {
		public HashSet<LiftoffEventScript> liftoffScripts = new HashSet<LiftoffEventScript>();

		private MapInstance map;
		private MapScript mapDisplay;

		private Transform cityParent;
		private Transform objectsParent;
		private Transform lootParent;

		private bool landingDone = false;

		public static LandingDisplayManager Create(Transform parent, MapInstance map, MapScript mapDisplay) {
			LandingDisplayManager manager = new GameObject("CityLandingDisplayManager").AddComponent<LandingDisplayManager>();
			manager.transform.SetParent(parent);
			manager.Initialize(map, mapDisplay);
			return manager;
		}

		public void Initialize(MapInstance map, MapScript mapDisplay) {
			this.map = map;
			this.mapDisplay = mapDisplay;
		}

		public void AnimateLanding() {
			StartCoroutine(LandingCoroutine());
			StartCoroutine(LandingDustCoroutine());
		}

		protected void BuildCityObj() {
			// cityParent must be assigned by this call, because SetHeight and the final snap to
			// zero read it.
			TakeOffDisplayManager.BuildCityObject(ref cityParent, ref objectsParent, ref lootParent, map, mapDisplay, liftoffScripts);
		}

		protected void StopLanding() {
			foreach(LiftoffEventScript script in liftoffScripts) {
				script?.DeactivateLiftoffMode();
			}

			CameraScript.Instance.StopShaking();
			AudioManager.Instance.FadeoutAudioSource("liftoff", 1);
			SystemsManager.Instance.pauseTransport = false;
			SystemsManager.Instance.CameraScript.cameraLockingObjects.Remove(this);
			SystemsManager.Instance.InputManager.ReleaseKeys(this);
			CameraScript.Instance.CurrentlyFreeCamera = false;
			// Completion is reported before the camera tween and before the Tesla display resumes.
			MapInstance.CurrentMap.TakeoffManager.LandingComplete();
			CameraScript.Instance.TweenToDefaultView();
			mapDisplay.TeslaDisplay.ResumeDisplay();
		}

		protected IEnumerator LandingCoroutine() {
			landingDone = false;
			BuildCityObj();
			SystemsManager.Instance.pauseTransport = true;
			float duration = GameConfig.Config.GetValue<float>("display.landing.shake.duration");
			float intensityStart = GameConfig.Config.GetValue<float>("display.landing.shake.intensity-start");
			float intensityEnd = GameConfig.Config.GetValue<float>("display.landing.shake.intensity-end");
			CameraScript.Instance.ShakeCamera(duration, intensityStart, intensityEnd);
			AudioManager.Instance.PlayClipLoop("liftoff", "liftoff");

			float phase1Time = GameConfig.Config.GetValue<float>("display.landing.acceleration.phase1-time");
			float phase2Time = GameConfig.Config.GetValue<float>("display.landing.acceleration.phase2-time");
			float phase1Accel = GameConfig.Config.GetValue<float>("display.landing.acceleration.phase1-acceleration");
			float phase2Accel = GameConfig.Config.GetValue<float>("display.landing.acceleration.phase2-acceleration");
			float totalTime = GameConfig.Config.GetValue<float>("display.landing.acceleration.total-time");

			// Strategic mode is switched off before the camera is taken over for the landing view.
			if (ManagementModeSystem.IsActive) {
				ManagementModeSystem.Instance.ToggleStrategicMode();
			}
			CameraMoveData dat = new CameraMoveData(GameConfig.Config.GetChild("display.landing.camera-view"));
			// The camera target is half the map's top-right world corner.
			dat.destPos = MapInstance.CurrentMap.Size.ToWorldTopRight() / 2;
			CameraScript.Instance.CurrentlyFreeCamera = true;
			SystemsManager.Instance.CameraScript.cameraLockingObjects.Add(this);
			SystemsManager.Instance.CameraScript.StartMoveAction(dat);
			
			SystemsManager.Instance.InputManager.InterceptKeys(this);

			// The zoom-out waits until the move started above has finished tweening.
			StartCoroutine(CameraZoomOut());

			// p1Speed is the cruise speed that deceleration at phase1Accel for phase1Time, then at
			// phase2Accel for phase2Time, brings to zero. For example, with phase times of 1 and
			// 1, accelerations of 2 and 4, and a total time of 3, p1Speed is 6.
			float p1Speed = phase1Time * phase1Accel + phase2Time * phase2Accel;
			// Example continued: (3 - 1 - 1) * 6 gives 6 units at constant speed.
			float constantSpeedDistance = (totalTime - phase1Time - phase2Time) * p1Speed;
			// Example continued: phase1Delta = 6 - 1 = 5, p2P1Speed = 4, phase2Delta = 4 - 2 = 2,
			// so startHeight = 6 + 5 + 2 = 13.
			float phase1Delta = p1Speed * phase1Time - phase1Accel * phase1Time * phase1Time / 2;
			float p2P1Speed = p1Speed - phase1Accel * phase1Time;
			float phase2Delta = p2P1Speed * phase2Time - phase2Accel * phase2Time * phase2Time / 2;

			float startHeight = constantSpeedDistance + phase1Delta + phase2Delta;

			float speed = p1Speed;
			float height = startHeight;
			SetHeight(height);
			// Frame steps are whole SimulationFrameTime increments, so height overshoots each
			// threshold a little rather than hitting it exactly.
			while(height > phase1Delta + phase2Delta) {
				height -= speed * TimeManager.SimulationFrameTime;
				SetHeight(height);
				yield return null;
			}
			while (height > phase2Delta) {
				speed -= TimeManager.SimulationFrameTime * phase1Accel;
				height -= speed * TimeManager.SimulationFrameTime;
				SetHeight(height);
				yield return null;
			}

			float p2StartHeight = height;
			// The start speed is recomputed from the actual height so that h = v*T - a*T*T/2 holds
			// at T = phase2Time, ending at zero speed. In the example, a height of 2 gives v = 2 +
			// 2 = 4, which matches p2P1Speed.
			float p2StartSpeed = height / phase2Time + phase2Accel * phase2Time / 2;

			// The loop stops before time reaches phase2Time, so the city is left slightly above
			// ground; the next step snaps it to zero.
			for(float time = TimeManager.SimulationFrameTime; time < phase2Time; time += TimeManager.SimulationFrameTime) {
				float offset = p2StartSpeed * time - phase2Accel * time * time / 2;
				height = p2StartHeight - offset;
				SetHeight(height);
				yield return null;
			}

			cityParent.position = new Vector3(cityParent.position.x, 0, cityParent.position.z);
			yield return null;

			// Releases the dust coroutine, which then stops its particles.
			landingDone = true;
			StopLanding();

			IEnumerator CameraZoomOut() {
				while (SystemsManager.Instance.CameraScript.IsTweening) {
					yield return null;
				}
				CameraMoveData dat2 = new CameraMoveData(GameConfig.Config.GetChild("display.landing.camera-zoomout"));
				SystemsManager.Instance.CameraScript.StartMoveAction(dat2);
			}
		}

		protected void SetHeight(float height) {
			Vector3 objPos = new Vector3(cityParent.position.x, height, cityParent.position.z);
			cityParent.position = objPos;
		}

		protected IEnumerator LandingDustCoroutine() {
			string prefabName = GameConfig.Config.GetValue<string>("display.landing.under-lights.prefab");
			float delay = GameConfig.Config.GetValue<float>("display.landing.under-lights.delay");

			// If this delay outlasts the landing, landingDone is already true and the smoke is
			// stopped as soon as it spawns.
			yield return new WaitForSeconds(delay);

			List<GameObject> dustobjects = new List<GameObject>();
			GameObject prefab = ResourceLoader<GameObject>.GetResource("Prefabs", prefabName);

			// Spawn all the objects
			foreach (GridPosition pos in map.CityLightsManager.OriginalDisplayPositions) {
				// Only light positions that are still city tiles get dust.
				if (map.CityManager.CityAreaManager.IsCityTile(pos)) {
					dustobjects.Add(Instantiate(prefab, pos.ToWorldCenter().ToVector3(), Quaternion.identity));
				}
			}

			// Wait for the landing to finish
			while (!landingDone) {
				yield return null;
			}

			// Stop the smoke
			foreach (GameObject obj in dustobjects) {
				foreach (ParticleSystem ps in obj.GetComponentsInChildren<ParticleSystem>()) {
					ps.Stop(true);
				}
			}

			// Wait for a while for the smoke to settle
			float aliveAfter = GameConfig.Config.GetValue<float>("display.landing.under-lights.alive-after");
			yield return new WaitForSeconds(aliveAfter);
			Debug.Log("Destroying dust objects");

			// Destroy all the smoke objects
			foreach (GameObject obj in dustobjects) {
				Destroy(obj);
			}
		}
	}
}
