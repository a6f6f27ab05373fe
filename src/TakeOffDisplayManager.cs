/*
 * Animates a city taking off. BuildCityObject moves every display object on a city tile, plus
 * several map overlays, under one CityParent transform. LiftoffCoroutine then shakes the camera,
 * loops the liftoff sound, moves and zooms the camera, and raises that parent with two-phase
 * acceleration until the configured time passes, when it releases camera and keys and calls
 * TakeoffComplete. LiftoffDustCoroutine runs alongside and, after a delay, spawns a prefab at each
 * city light position still inside the city. Initialize must run before AnimateTakeoff, since both
 * coroutines read map and mapDisplay.
 */
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class TakeOffDisplayManager : MonoBehaviour
    {
        /// <summary>
        /// Every non-null entry is switched into liftoff mode when the city object is built; null
        /// entries are skipped.
        /// </summary>
        public HashSet<LiftoffEventScript> liftoffScripts = new();
        
        private MapInstance map;
        private MapScript mapDisplay;
        
        /// <summary>
        /// Created on the first BuildCityObject call and reused afterwards; objectsParent and
        /// lootParent become its children.
        /// </summary>
        private Transform cityParent;
        private Transform objectsParent;
        private Transform lootParent;
        
        protected void Update()
        {
            
        }

        /// <summary>
        /// Builds a new GameObject carrying this component under parent and initializes it, so the
        /// result is ready for AnimateTakeoff.
        /// </summary>
        public static TakeOffDisplayManager Create(Transform parent, MapInstance map, MapScript mapDisplay)
        {
            var takeOffDisplayManager = new GameObject("CityFlightDisplayManager").AddComponent<TakeOffDisplayManager>();
            takeOffDisplayManager.transform.SetParent(parent);
            takeOffDisplayManager.Initialize(map, mapDisplay);
            
            return takeOffDisplayManager;
        }
        
        public void Initialize(MapInstance map, MapScript mapDisplay)
        {
            this.map = map;
            this.mapDisplay = mapDisplay;
        }

        public void AnimateTakeoff()
        {
            // Both coroutines start in the same frame and then run independently; the dust one
            // waits out its own delay, so its timing does not depend on the flight.
            this.StartCoroutine(this.LiftoffCoroutine());
            this.StartCoroutine(this.LiftoffDustCoroutine());
        }

        /// <summary>
        /// Static, and takes the parents by reference so that the caller's fields receive any
        /// transforms created here.
        /// </summary>
        public static void BuildCityObject(ref Transform cityParent, ref Transform objectsParent, ref Transform lootParent, 
            MapInstance map, MapScript mapDisplay, IEnumerable<LiftoffEventScript> liftoffScripts)
        {
            // The three parents are created together only when cityParent is missing, so a later
            // call reuses the existing hierarchy.
            if (cityParent == null)
            {
                cityParent = new GameObject("CityParent").transform;
                objectsParent = new GameObject("CityObjects").transform;
                lootParent = new GameObject("LootObjects").transform;
                
                objectsParent.SetParent(cityParent);
                lootParent.SetParent(cityParent);
            }
            
            // Overlays are anchored or reparented to cityParent so they rise with the city;
            // SetParent with true keeps each one's world position, so nothing jumps when it is
            // moved.
            mapDisplay.RoadDirectionsDisplay.AnchorToCity(cityParent);
            mapDisplay.InputOutputDisplayManager.AnchorToCity(cityParent);
            mapDisplay.MapEntityDisplayManager.CitizensParent.SetParent(cityParent, true);
            
            mapDisplay.TeslaDisplay.DisableDisplay();
            mapDisplay.CityEdgesDisplayManager.transform.SetParent(cityParent, true);
            
            // An entity moves when the tile under its center position is a city tile; objects
            // elsewhere stay on the ground.
            foreach (var keyValue in mapDisplay.EntityScriptManager.AllScripts)
            {
                var gridPosition = keyValue.Key.CenterPosition.ToGridPosition();
                if (map.CityAreaManager.IsCityTile(gridPosition))
                {
                    keyValue.Value.MonoBehaviour.transform.SetParent(objectsParent, true);
                }
            }

            foreach (var liftoffScript in liftoffScripts)
            {
                liftoffScript?.ActivateLiftoffMode();
            }

            // Loot is tested by its own grid position and moved under lootParent, which itself
            // sits under cityParent.
            foreach (var keyValue in mapDisplay.LootDisplayManager.AllLootObjects)
            {
                if (map.CityAreaManager.IsCityTile(keyValue.Key.GridPosition))
                {
                    keyValue.Value.transform.SetParent(lootParent, true);
                }
            }
        }
        
        protected void BuildCityObj()
        {
            BuildCityObject(ref cityParent, ref objectsParent, ref lootParent, map, mapDisplay, liftoffScripts);
        }

        protected IEnumerator LiftoffCoroutine()
        {
            this.BuildCityObj();

            // Transport is paused as soon as the city object is built, before any movement starts.
            SystemsManager.Instance.pauseTransport = true;
            
            var shakeDuration = GameConfig.Config.GetValue<float>("display.liftoff.shake.duration");
            var shakeIntensityBeg = GameConfig.Config.GetValue<float>("display.liftoff.shake.intensity-start");
            var shakeIntensityEnd = GameConfig.Config.GetValue<float>("display.liftoff.shake.intensity-end");
            CameraScript.Instance.ShakeCamera(shakeDuration, shakeIntensityBeg, shakeIntensityEnd);
            AudioManager.Instance.PlayClipLoop("liftoff", "liftoff");
            
            var warmupTime = GameConfig.Config.GetValue<float>("display.liftoff.acceleration.warmup-time");
            var phase1Time = GameConfig.Config.GetValue<float>("display.liftoff.acceleration.phase1-time");
            var maxSpeed = GameConfig.Config.GetValue<float>("display.liftoff.acceleration.max-speed");
            var phase1Accel = GameConfig.Config.GetValue<float>("display.liftoff.acceleration.phase1-acceleration");
            var phase2Accel = GameConfig.Config.GetValue<float>("display.liftoff.acceleration.phase2-acceleration");
            var totalTime = GameConfig.Config.GetValue<float>("display.liftoff.acceleration.total-time");
            
            // Strategic mode is toggled only while it is active, so the flight is not shown from
            // inside it.
            if (ManagementModeSystem.IsActive)
            {
                ManagementModeSystem.Instance.ToggleStrategicMode();
            }

            var cameraMove = new CameraMoveData(GameConfig.Config.GetChild("display.liftoff.camera-view"));
            // The config child supplies the other move settings; only the destination is replaced,
            // with half of the map's top-right world corner.
            cameraMove.destPos = MapInstance.CurrentMap.Size.ToWorldTopRight() / 2;
            CameraScript.Instance.CurrentlyFreeCamera = true;
            // The camera is locked and keys are captured by this manager until the city has
            // risen, just before TakeoffComplete.
            SystemsManager.Instance.CameraScript.cameraLockingObjects.Add(this);
            SystemsManager.Instance.CameraScript.StartMoveAction(cameraMove);
            SystemsManager.Instance.InputManager.InterceptKeys(this);

            // Polls each frame until the first camera move stops tweening, then starts the
            // zoom-out move, so the two moves run one after the other instead of overlapping.
            IEnumerator StartZoomOutAfterMove()
            {
                while (SystemsManager.Instance.CameraScript.IsTweening)
                {
                    yield return null;
                }
                
                var cameraMovePartTwo = new CameraMoveData(GameConfig.Config.GetChild("display.liftoff.camera-zoomout"));
                SystemsManager.Instance.CameraScript.StartMoveAction(cameraMovePartTwo);
            }
            
            this.StartCoroutine(StartZoomOutAfterMove());
            
            // This wait uses Unity's scaled time, while the loop below advances its clock by
            // TimeManager.SimulationFrameTime per frame.
            yield return new WaitForSeconds(warmupTime);
            
            // The clock starts at warmupTime, so phase1Time and totalTime are measured from the
            // start of the coroutine and include the warmup.
            var time = warmupTime;
            
            float speed = 0;
            while (true)
            {
                // Each frame moves by the current speed and only then accelerates: phase1Accel
                // until time passes phase1Time, phase2Accel after. Example: phase1Accel 2 and a
                // frame time of 0.02 give a first step of 0 and a new speed of 0.04. Once speed
                // reaches maxSpeed, the city rises at exactly maxSpeed.
                if (speed < maxSpeed)
                {
                    cityParent.position += Vector3.up * TimeManager.SimulationFrameTime * speed;
                    speed += (time > phase1Time ? phase2Accel : phase1Accel) * TimeManager.SimulationFrameTime;
                } else {
                    cityParent.position += Vector3.up * TimeManager.SimulationFrameTime * maxSpeed;
                }

                time += TimeManager.SimulationFrameTime;
                // On the first frame past totalTime the camera lock and key capture are released
                // and the takeoff manager is told the flight is done; the city stays at the height
                // it reached.
                if (time > totalTime)
                {
                    SystemsManager.Instance.CameraScript.cameraLockingObjects.Remove(this);
                    SystemsManager.Instance.InputManager.ReleaseKeys(this);
                    map.TakeoffManager.TakeoffComplete();
                    yield break;
                }
                
                yield return null;
            }
        }

        protected IEnumerator LiftoffDustCoroutine()
        {
            
            // Delay and prefab name come from config; the prefab itself is loaded only after the
            // delay.
            var delay = GameConfig.Config.GetValue<float>("display.liftoff.under-lights.delay");
            var prefabName = GameConfig.Config.GetValue<string>("display.liftoff.under-lights.prefab");

            yield return new WaitForSeconds(delay);
            
            var prefab = ResourceLoader<GameObject>.GetResource("Prefabs", prefabName);
            // Each original light position is checked again against the city area. Instances are
            // created without a parent, so they stay on the ground while the city rises.
            foreach (var gridPosition in map.CityLightsManager.OriginalDisplayPositions)
            {
                if (map.CityManager.CityAreaManager.IsCityTile(gridPosition))
                {
                    Instantiate(prefab, gridPosition.ToWorldCenter().ToVector3(0), Quaternion.identity);
                }
            }
        }
    }
}
