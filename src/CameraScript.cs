/*
 * Drives the main game camera by keeping a ground point, a zoom distance and an Euler rotation,
 * and placing the transform at the ground point backed off along its forward axis by the zoom.
 * Each frame Simulate reads the view keys, picks the mech, free or third control mode and runs it.
 * It then eases the current zoom toward its target and advances any rotate-around or tween
 * controller, dropping each once finished. Lock sets block position, angle and zoom changes unless
 * a caller passes ignoreLock. The class also forwards fog rendering to CameraFogRender and applies
 * the map biome's post-processing profile and the player's display settings.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace RalsaNo
{
    public class CameraScript : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; later cameras use it to share its post-processing
        /// profile and its fog rendering.
        /// </summary>
        public static CameraScript Instance;

        private float startZoom = 30;

        [SerializeField]
        public float zoomRate = 5;

        [SerializeField]
        public float fastZoomDistance = 2.5E+00f;

        [SerializeField]
        public float slowZoomDistance = 1E+00f;

        [SerializeField]
        public float fastZoomSpeed = 10;

        [SerializeField]
        public float slowZoomSpeed = 2;

        [SerializeField]
        public float rotateSpeed = 5;

        [SerializeField]
        public float minDragDistance = 12;

        [SerializeField]
        public float minRotateDistance = 1.5E-01f;

        [SerializeField]
        private Text mousePosText;

        [SerializeField]
        private PostProcessVolume ppVolume;

        [SerializeField]
        private PostProcessLayer ppLayer;

        /// <summary>
        /// Any entry here makes IsScrollZoomDisabled true; this class only reads the set.
        /// </summary>
        public HashSet<object> zoomDisabled = new HashSet<object>();
        /// <summary>
        /// NaN until strategic mode has stored the zoom to return to, which ExitStrategicMode
        /// checks before leaving.
        /// </summary>
        protected float lastZoom = float.NaN;

        private CameraFogRender fogRender;
        public RenderTexture VisionRenderTexture
        {
            get
            {
                return fogRender.VisionRenderTexture;
            }
        }
        public CameraFogRender FogRender
        {
            get
            {
                return fogRender;
            }
        }

        private Camera myCamera;
        private InputManager inputManager;

        private CameraControlMode mechControlMode;
        private CameraControlMode freeControlMode;
        private CameraControlThird thirdControlMode;
        private CameraControllerRotateAround rotateAroundMode;
        private CameraControllerTween tweenMode;

        private CameraControlMode activeControlMode;

        /// <summary>
        /// zoom is the current distance from ground point to camera; targetZoom is the value
        /// AnimateZoom eases it toward, unless SetZoom is asked to jump.
        /// </summary>
        private float zoom;
        private float targetZoom;
        private Vector3 groundPosition;

        public Vector3 GroundPosition
        {
            get
            {
                return groundPosition;
            }
        }
        public float Zoom
        {
            get
            {
                return zoom;
            }
        }

        public bool RotatedThisFrame { get; set; }
        public bool ZoomedThisFrame { get; set; }

        protected bool initialized = false;

        protected float minZoom;
        protected float maxZoom;
        protected float minAngle;
        protected float maxAngle;

        public bool FreeCameraToggle { get; private set; }
        public bool CurrentlyFreeCamera { get; set; }
        public bool FreeCameraInManagement { get; set; }
        public bool RemoveFogOfWar { get; set; }
        public bool IsScrollZoomDisabled
        {
            get
            {
                return zoomDisabled.Count > 0;
            }
        }
        public bool IsTweening
        {
            get
            {
                // Compares against false so that having no tween at all reads as not tweening.
                return tweenMode?.IsFinished == false;
            }
        }
        public bool IsThird
        {
            get
            {
                return thirdControlMode?.IsActive == true;
            }
        }
        public Camera Camera
        {
            get
            {
                return myCamera;
            }
        }
        public bool IsCameraLocked
        {
            get
            {
                return cameraLockingObjects.Count > 0;
            }
        }
        public bool IsAngleLocked
        {
            get
            {
                return IsCameraLocked || cameraAngleLockingObjects.Count > 0;
            }
        }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (MapInstance.CurrentMap != null && ppVolume != null)
            {
                // A second camera created while a map is loaded takes the first camera's shared
                // profile instead of keeping its own.
                ppVolume.profile = CameraScript.Instance.ppVolume.sharedProfile;
            }

            myCamera = GetComponent<Camera>();
            CurrentlyFreeCamera = DebugSettings.Instance.freeCamera;
            RemoveFogOfWar = DebugSettings.Instance.removeFogOfWar;
            defaultEuler = transform.eulerAngles;
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Blits through the singleton's fog renderer, so every camera shows the same fog;
            // without one the image passes through unchanged.
            if (Instance?.FogRender != null)
            {
                Instance.FogRender.DoBlit(source, destination);
            }
            else
            {
                UnityEngine.Graphics.Blit(source, destination);
            }
        }

        public void TweenToDefaultView()
        {
            var tweenTime = GameConfig.Config.GetValue<float>("display.camera.tween-time");
            DoTween(defaultEuler, startZoom, tweenTime);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Simulate relies on Initialize(InputManager, ...) having already built the control
            // modes and fog renderer; this call only loads zoom and angle limits from config.
            Initialize();

            // Returning to the default view is refused while the camera is locked, but the
            // top-down toggle below is not.
            if (!IsCameraLocked && InputManager.Instance != null && InputManager.Instance.IsKeyDown(KeyId.DefaultView, true, true))
            {
                TweenToDefaultView();
            }

            if (InputManager.Instance != null && InputManager.Instance.IsKeyDown(KeyId.TopDownView, true, true))
            {
                if (isStrategicView)
                {
                    ExitStrategicMode();
                }
                else
                {
                    SetStrategicMode();
                }
            }

            var oldMode = activeControlMode;
            // On the first frame oldMode is null, so the chosen mode receives SwitchedToMode;
            // afterwards it is only called when the free-camera flag flips.
            activeControlMode = CurrentlyFreeCamera ? freeControlMode : mechControlMode;
            if (oldMode != activeControlMode)
            {
                activeControlMode.SwitchedToMode();
            }

            if (inputManager.IsKeyDown(KeyId.CameraControlMode, true, false))
            {
                thirdControlMode.ToggleMode();
            }

            // The third mode overrides the free or mech choice for this frame only, since
            // activeControlMode is recomputed at the top of every Simulate, and switching into it
            // does not call SwitchedToMode.
            if (thirdControlMode.IsActive)
            {
                activeControlMode = thirdControlMode;
            }

            if (mousePosText != null)
            {
                mousePosText.text = (string)Infrastructure.WorldPosition.FromVector3(GetGroundPointFromScreen(Input.mousePosition)).ToGridPosition();
            }

            // Order matters: the control mode moves first, zoom then eases, and the rotate-around
            // and tween controllers run last, so they act after the player's input for this frame.
            activeControlMode.Simulate(deltaTime, unscaledTime);
            AnimateZoom(unscaledTime);

            if (rotateAroundMode != null)
            {
                rotateAroundMode.Simulate(deltaTime, unscaledTime);

                if (rotateAroundMode.IsFinished)
                {
                    rotateAroundMode = null;
                }
            }

            if (tweenMode != null)
            {
                tweenMode.Simulate(deltaTime, unscaledTime);

                if (tweenMode.IsFinished)
                {
                    tweenMode = null;
                }
            }
        }

        public byte[] GetSeenTexture()
        {
            return fogRender.GetSeenTexture();
        }


        public void AdjustTargetZoom(float rate)
        {
            // Scales the target, not the current zoom, so repeated calls compound: rate 1.1
            // applied twice turns 30 into 36.3 before clamping.
            SetZoom(targetZoom * rate);
        }

        public void SetZoom(float newTarget, bool jump = false, bool ignoreLock = false)
        {
            if (IsAngleLocked && !ignoreLock)
            {
                return;
            }
            Initialize();
            // The upper limit is lifted to 10000 when there is no SystemsManager, in debug free
            // camera, or in the takeoff view while the city is airborne; otherwise the configured
            // maxZoom applies.
            var flatView = SystemsManager.Instance == null || CurrentlyFreeCamera && DebugSettings.Instance.freeCamera || TakeoffManager.IsCityInAir && SettingsWindowScript.IsTakeoffView;

            targetZoom = Mathf.Clamp(newTarget, minZoom, flatView ? 10000 : maxZoom);

            if (jump)
            {
                zoom = targetZoom;
            }
        }

        public void Initialize(InputManager inputManager, PubsubManager pubsub = null)
        {
            // Builds the fog renderer and the mech, free and third control modes that Simulate
            // depends on, then snaps zoom straight to the starting value.
            this.inputManager = inputManager;
            fogRender = new CameraFogRender(myCamera, this);
            mechControlMode = new CameraControlMech(this);
            freeControlMode = new CameraControlFree(this, inputManager);
            thirdControlMode = new CameraControlThird(this);

            SetZoom(startZoom, true);

            if (pubsub != null)
            {
                // The map already on display is applied at once, since the event only reports
                // later changes.
                if (SystemsManager.Instance?.MapManager?.DisplayedMap != null)
                {
                    DisplayMapChanged(SystemsManager.Instance.MapManager.DisplayedMap);
                }
                pubsub.displayMapChanged += DisplayMapChanged;
            }
        }

        public void PositionCamera(Infrastructure.WorldPosition pos, bool ignoreLock = false)
        {
            PositionCamera(pos.ToVector3(), ignoreLock);
        }

        public void PositionCamera(Vector3 groundPosition, bool ignoreLock = false)
        {
            if (!IsCameraLocked || ignoreLock)
            {
                // A locked camera keeps its old ground point but is still re-placed below, so zoom
                // and shake keep working.
                this.groundPosition = groundPosition;
            }

            if (!DebugSettings.Instance.freeCamera)
            {
                ClampGroundPosition();
            }

            // The camera sits zoom units behind the ground point along its own forward axis; with
            // zoom 30 looking straight down, it is 30 units above the point.
            transform.position = this.groundPosition - transform.forward * zoom;

            if (shakingData != null)
            {
                float deltaIntensity = shakingData.endIntensity - shakingData.startIntensity;
                // Shake strength moves linearly from start to end over the duration and then holds
                // at the end value; for example start 1, end 0, duration 2 and 0.5 passed gives
                // 0.75.
                float currIntensity = ((Mathf.Min(1, shakingData.passedTime / shakingData.duration) * deltaIntensity) + shakingData.startIntensity);
                Vector3 shakeAmount = UnityEngine.Random.insideUnitSphere * currIntensity;
                transform.position = transform.position + shakeAmount;
            }
        }

        public void ShakeCamera(float duration, float startInensity, float endIntensity)
        {
            shakingData = new ShakeData(duration, startInensity, endIntensity);
        }

        public void StopShaking()
        {
            shakingData = null;
        }

        public void StartMoveAction(CameraMoveData moveData)
        {
            if (tweenMode != null)
            {
                tweenMode.EndTween();
                tweenMode = null;
            }

            // Delta moves are turned into absolute ones from the current state, while NaN angles
            // or zoom and a null position still mean leave that part alone.
            if (moveData.isDelta)
            {
                moveData = new CameraMoveData(moveData.destPos != null ? WorldPosition.FromVector3(groundPosition) + moveData.destPos : null
                    , moveData.angles.IsNan() ? moveData.angles : transform.eulerAngles + moveData.angles
                    , float.IsNaN(moveData.zoom) ? float.NaN : zoom + moveData.zoom
                    , moveData.transitionTime);
            }

            if (moveData.transitionTime <= 0)
            {
                // An instant move sets freeCamera for its duration so PositionCamera skips map
                // clamping, then restores it; all three setters also bypass locks.
                var currentFreeCam = DebugSettings.Instance.freeCamera;

                DebugSettings.Instance.freeCamera = true;
                PositionCamera(moveData.destPos == null ? groundPosition : moveData.destPos.ToVector3(), true);
                SetRotation(moveData.angles.IsNan() ? transform.eulerAngles : moveData.angles, true, true);
                SetZoom(float.IsNaN(moveData.zoom) ? zoom : moveData.zoom, true, true);
                DebugSettings.Instance.freeCamera = currentFreeCam;
            }
            else
            {
                var tweenData = new TweenData()
                {
                    tweenPosition = moveData.destPos != null,
                    startGroundPos = groundPosition,

                    endGroundPos = moveData.destPos == null ? groundPosition : moveData.destPos.ToVector3(),

                    startRotation = transform.eulerAngles,
                    endRotation = moveData.angles.IsNan() ? transform.eulerAngles : moveData.angles,

                    startZoom = zoom,
                    endZoom = float.IsNaN(moveData.zoom) ? zoom : moveData.zoom,

                    tweenTime = moveData.transitionTime,
                };

                // Any running tween was ended first above, so only one tween controller runs at a
                // time.
                this.tweenMode = new CameraControllerTween(this, tweenData);
            }
        }

        public void StartRotateAroundAction(RotateAroundData rotateAroundData)
        {
            this.rotateAroundMode = new CameraControllerRotateAround(this, rotateAroundData);
        }

        public void ClearSeen()
        {
            fogRender.ClearSeen();
        }

        public Vector3 GetCenterGroundPosition()
        {
            return groundPosition;
        }

        public Vector3 GetGroundPointFromScreen(Vector2 screenPoint)
        {
            Ray ray = myCamera.ScreenPointToRay(screenPoint);
            // Intersects the screen ray with the flat plane at height zero and ignores floor
            // height, unlike GetScreenPosFromGround, which lifts the point to the floor height of
            // its grid cell.
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            float dist;
            plane.Raycast(ray, out dist);
            return ray.GetPoint(dist);
        }

        public Vector2 GetScreenPosFromGround(WorldPosition groundPos)
        {
            return myCamera.WorldToScreenPoint(groundPos.ToVector3(SystemsManager.Instance.MapManager.DisplayedMap.FloorHeightManager.GetHeight(groundPos.ToGridPosition())));
        }

        public void DoTween(Vector3 targetRotation, float targetZoom, float tweenTime)
        {
            // The previous tween is ended before the start values are read, so the new one begins
            // from the state EndTween leaves.
            if (tweenMode != null)
            {
                tweenMode.EndTween();
                tweenMode = null;
            }

            var data = new TweenData()
            {
                tweenPosition = false,

                startRotation = myCamera.transform.eulerAngles,
                startZoom = zoom,

                endRotation = targetRotation,
                endZoom = targetZoom,

                tweenTime = tweenTime,

                startGroundPos = groundPosition,
                endGroundPos = groundPosition,
            };
            tweenMode = new CameraControllerTween(this, data);
        }

        public void SetRotation(Vector3 newEuler, bool groundPosStays, bool ignoreLock = false)
        {
            if (IsAngleLocked && !ignoreLock)
            {
                return;
            }
            myCamera.transform.eulerAngles = newEuler;

            // Re-placing around the same ground point keeps it centred after the rotation changes
            // the forward axis.
            PositionCamera(groundPosition);
        }

        public void SetPositionAndZoomFromTransform()
        {
            // Recovers ground point and zoom from wherever the transform was put, by casting its
            // forward ray onto the ground plane.
            groundPosition = GetGroundPositionFromTransform();
            SetZoom((groundPosition - myCamera.transform.position).magnitude);
            PositionCamera(groundPosition);
        }

        public void InitPostProcessingSettings()
        {
            var ppProfile = ppVolume.profile;

            ppProfile.GetSetting<Bloom>().enabled.Override(SettingsWindowScript.IsBloomOn);
            ppProfile.GetSetting<Vignette>().enabled.Override(SettingsWindowScript.IsVignette);
            // AmbientOcclusionLevel must name an AmbientOcclusionQuality value, or Enum.Parse
            // throws.
            ppProfile.GetSetting<AmbientOcclusion>().quality.Override((AmbientOcclusionQuality)Enum.Parse(typeof(AmbientOcclusionQuality), SettingsWindowScript.AmbientOcclusionLevel));
            try
            {
                if (!string.IsNullOrEmpty(currentPPName))
                {
                    var originalExposure = origExposurePerBiome.GetOrDefault(currentPPName, 2.27f);
                    // Brightness offsets the profile's first recorded exposure; with the fallback
                    // 2.27 and brightness 0.7, exposure becomes 2.27 + 0.2 × 3 = 2.87.
                    ppProfile.GetSetting<ColorGrading>().postExposure.Override(originalExposure + (SettingsWindowScript.BrightnessValue - 0.5f) * postExposureDeltaMul);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            ppLayer.antialiasingMode = SettingsWindowScript.IsAntiAliasing ? PostProcessLayer.Antialiasing.FastApproximateAntialiasing : PostProcessLayer.Antialiasing.None;
        }

        protected void Initialize()
        {
            if (initialized)
            {
                return;
            }
            // Zoom and pitch limits come from the game config; SetZoom clamps to minZoom and
            // maxZoom, and strategic mode tweens to maxAngle and maxZoom.
            minZoom = GameConfig.Config.GetValue<float>("display.camera.min-zoom");
            maxZoom = GameConfig.Config.GetValue<float>("display.camera.max-zoom");
            minAngle = GameConfig.Config.GetValue<float>("display.camera.min-angle");
            maxAngle = GameConfig.Config.GetValue<float>("display.camera.max-angle");
        }

        protected void DisplayMapChanged(MapInstance map)
        {
            if (ppVolume != null)
            {
                // A map without a biome post-processing name keeps the current profile, while the
                // fog renderer is told about every map change.
                if (!string.IsNullOrEmpty(map.GenParams?.biome?.PostProcessingName))
                {
                    SetPostProcessingProfile(map.GenParams?.biome?.PostProcessingName);
                }
            }

            fogRender.DisplayMapChanged(map);
        }

        /// <summary>
        /// Static, so the first exposure seen for each profile name is kept across camera
        /// instances.
        /// </summary>
        protected static Dictionary<string, float> origExposurePerBiome = new Dictionary<string, float>();
        float postExposureDeltaMul = 3;
        private string currentPPName;

        private void AnimateZoom(float unscaledTime)
        {
            // rate is the ratio between current and target zoom, flipped to be at least 1, so
            // zooming in and zooming out ease alike.
            var rate = zoom / targetZoom;
            if (rate < 1)
            {
                rate = 1 / rate;
            }

            var mult = 1f;

            if (rate > fastZoomDistance)
            {
                mult = fastZoomSpeed;
            }
            else if (rate < slowZoomDistance)
            {
                mult = slowZoomSpeed;
            }
            else
            {
                // Between the two thresholds the speed is interpolated; with the defaults 1 and
                // 2.5 and a rate of 2, t is (2 − 1) / 2.5 = 0.4, giving 2 + 0.4 × 8 = 5.2.
                mult = Mathf.Lerp(slowZoomSpeed, fastZoomSpeed, (rate - slowZoomDistance) / (fastZoomDistance / slowZoomDistance));
            }

            // The factor is scaled by the unscaledTime argument: 5.2 with 0.1 gives 1.42, so a
            // zoom of 30 heading to 60 becomes 42.6, and the step below is capped so it never
            // passes the target.
            mult = 1 + (mult - 1) * unscaledTime;

            float newZoom;
            if (targetZoom > zoom)
            {
                newZoom = zoom * mult;

                if (newZoom > targetZoom)
                {
                    newZoom = targetZoom;
                }
            }
            else
            {
                newZoom = zoom / mult;

                if (newZoom < targetZoom)
                {
                    newZoom = targetZoom;
                }
            }

            // The camera is only re-placed when zoom actually changed, and that re-placement also
            // applies any shake.
            if (newZoom != zoom)
            {
                zoom = newZoom;
                PositionCamera(groundPosition);
            }
        }

        protected Vector3 GetGroundPositionFromTransform()
        {
            var ray = new Ray(myCamera.transform.position, myCamera.transform.forward);
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            float dist;
            if (plane.Raycast(ray, out dist))
            {
                return ray.GetPoint(dist);
            }

            // A forward ray that misses the ground plane, such as one pointing upward, yields the
            // world origin.
            return Vector3.zero;
        }

        private void ClampGroundPosition()
        {
            if (MapInstance.CurrentMap == null)
            {
                return;
            }
            // Clamp bounds run from grid cell 0,0 to the map's top-right corner in world space,
            // and height is left unchanged.
            var mapMaxPos = MapInstance.CurrentMap.Size.ToWorldTopRight().ToVector3();
            var mapMinPos = new GridPosition(0, 0).ToWorldPosition().ToVector3();

            groundPosition = new Vector3(Mathf.Clamp(groundPosition.x, mapMinPos.x, mapMaxPos.x), groundPosition.y, Mathf.Clamp(groundPosition.z, mapMinPos.z, mapMaxPos.z));
        }

        private ShakeData shakingData;
        protected Vector3 lastEuler;

        protected bool isStrategicView = false;
        /// <summary>
        /// Any entry in the first set locks both position and angle; entries in the angle set lock
        /// rotation and zoom only. IsAngleLocked guards SetRotation and SetZoom, and IsCameraLocked
        /// guards PositionCamera and the default-view key.
        /// </summary>
        public HashSet<object> cameraLockingObjects = new HashSet<object>();
        public HashSet<object> cameraAngleLockingObjects = new HashSet<object>();

        protected Vector3 defaultEuler;
        protected float defaultZoom;

        private void SetPostProcessingProfile(string volumeName)
        {
            ppVolume.profile = Infrastructure.ResourceLoader<PostProcessProfile>.GetResource("PostProcessing", volumeName, false);
            currentPPName = volumeName;
            try
            {
                // Only the first exposure seen for a name is stored, so brightness changes later
                // written into the same profile are not taken as its base.
                if (!origExposurePerBiome.ContainsKey(volumeName))
                {
                    origExposurePerBiome[volumeName] = ppVolume.profile.GetSetting<ColorGrading>().postExposure;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            InitPostProcessingSettings();
        }

        public void SetStrategicMode()
        {
            if (isStrategicView)
            {
                return;
            }

            lastEuler = myCamera.transform.eulerAngles;
            lastZoom = zoom;
            // Yaw snaps to the nearest multiple of 90: 130 degrees gives round(1.44) = 1, so 90,
            // while 140 gives 180.
            var nearestMyEuler = Mathf.RoundToInt(myCamera.transform.eulerAngles.y / 90) * 90;
            var tweenTime = GameConfig.Config.GetValue<float>("display.camera.tween-time");

            // The manager type is the lock key so ExitStrategicMode can remove exactly this entry;
            // while it is set, SetRotation and SetZoom refuse calls without ignoreLock.
            cameraAngleLockingObjects.Add(typeof(ManagementModeDisplayManager));
            DoTween(new Vector3(maxAngle, nearestMyEuler, 0), maxZoom, tweenTime);
            isStrategicView = true;
        }

        public void ExitStrategicMode()
        {
            if (!isStrategicView)
            {
                return;
            }

            // lastZoom stays NaN until SetStrategicMode has run, so there is nothing to return to.
            if (float.IsNaN(lastZoom))
            {
                return;
            }

            var tweenTime = GameConfig.Config.GetValue<float>("display.camera.tween-time");
            cameraAngleLockingObjects.Remove(typeof(ManagementModeDisplayManager));
            DoTween(lastEuler, lastZoom, tweenTime);
            isStrategicView = false;
        }
    }
}
