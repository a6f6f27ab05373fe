/*
 * Lazily created singleton that plays named sounds either at world positions or on sources
 * attached to itself (the camera sources). It pools AudioSource objects in two queues and returns
 * them to the queues when playback ends. A request resolves the name through AudioDefs, takes a
 * source from a supplied factory, applies clip, volume and pitch, then starts a coroutine that
 * waits for the end and calls a finish callback that stops and re-enqueues the source. Looping
 * sounds are tracked by id so they can be stopped, faded or timed out. Simulate, run every frame,
 * moves the object (and the AudioListener added in Init) and drives the music and ambiance
 * managers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.Audio;

namespace RalsaNo
{
    public class AudioManager : MonoBehaviour
    {
        private static AudioManager _instance;

        [SerializeField] protected AudioSource worldSourcePrefab;
        [SerializeField] protected AudioSource cameraSourcePrefab;
        [SerializeField] protected AudioMixer audioMixer;
        private Transform worldSourcesParent;
        /// <summary>
        /// Static and reset to 0 in Init. It is the height used when a WorldPosition is converted
        /// to a Vector3 for playback.
        /// </summary>
        private static float worldPositionSoundHeight;
        
        /// <summary>
        /// Idle sources waiting for reuse. Sources are created on demand when a queue is empty and
        /// are never destroyed here.
        /// </summary>
        private Queue<AudioSource> cameraAudioSources = new Queue<AudioSource>();
        private Queue<AudioSource> worldAudioSources = new Queue<AudioSource>();
        private Dictionary<string, AudioClip[]> audioSets = new Dictionary<string, AudioClip[]>();

        
        private AudioDefs audioDefs;
        private Transform playerUnitTransform;

        public static AudioManager Instance
        {
            get
            {
                // The first access instantiates the prefab, binds the player unit if one already
                // exists, and then runs Init, which subscribes for later player unit changes.
                if (_instance == null)
                {
                    _instance = Instantiate(ResourceLoader<AudioManager>.GetResource("Prefabs", "AudioManagerPrefab"));
                    if (PlayerCharacter.Instance?.PlayerUnit != null)
                    {
                        _instance.SetPlayerUnitObj(PlayerCharacter.Instance.PlayerUnit);
                    }

                    _instance.Init();
                }

                return _instance;
            }
        }

        public static void PlayClipAtPoint(string clipName, WorldPosition position)
        {
            Instance.PlayClipAtPointInternal(clipName, position.ToVector3(worldPositionSoundHeight));
        }

        public static void PlayClipAtPoint(string clipName, Vector3 position)
        {
            Instance.PlayClipAtPointInternal(clipName, position);
        }
        
        public static void PlayClipAtCamera(string clipName, Action onComplete = null)
        {
            Instance.PlayClipAtCameraInternal(clipName, onComplete);
        }

        public static void PlayDialogueAudio(string clipName, float pitchNormalized)
        {
            Instance.PlayClipAtCameraInternal(clipName, pitchNormalized, null);
        }

        /// <summary>
        /// Replaces the definition cache so that clip config is read again on the next request.
        /// </summary>
        public void ResetDefs()
        {
            audioDefs = new AudioDefs();
        }
        
        /// <summary>
        /// Keyed by id, so at most one looping source is tracked per id.
        /// </summary>
        private Dictionary<string, AudioSource> playUntilStopSources = new Dictionary<string, AudioSource>();
        private Dictionary<string, Coroutine> playUntilStopDurationCoroutines = new Dictionary<string, Coroutine>();
        
        /// <summary>
        /// A null pos uses the camera pool; otherwise a world source is placed at pos. The id
        /// defaults to the clip name. With playOnce the duration becomes one clip length, so the
        /// loop is stopped after a single pass. A duration of 0 loops until it is stopped
        /// explicitly.
        /// </summary>
        public void PlayClipLoop(string name, string id = null, float duration = 0, WorldPosition pos = null, bool playOnce = false)
        {
            Func<AudioSource> getSource;
            Action<AudioSource> onEnd;

            if (pos == null)
            {
                getSource = GetFreeCameraSource;
                onEnd = CameraPlayFinished;
            }
            else
            {
                getSource = () => GetFreeWorldSource(pos.ToVector3(worldPositionSoundHeight));
                onEnd = WorldPlayFinished;
            }

            AudioSource source = GetSetupAudioSource(name, getSource);
            if (playOnce && source != null)
            {
                duration = source.clip.length;
            }

            if (id == null)
            {
                id = name;
            }
            
            // Any sound already registered under this id is stopped before the new one is
            // registered, even when the new name resolves to nothing.
            StopAudioSource(id);
            
            if (source != null)
            {
                source.loop = true;
                playUntilStopSources[id] = source;
                // Because loop is set, this coroutine only ends once the source is stopped; it
                // then hands the source back to its pool.
                StartCoroutine(PlayUntilStoppedCoroutine(source, onEnd));

                if (duration > 0)
                {
                    playUntilStopDurationCoroutines[id] = StartCoroutine(StopPlayingInSeconds(id, duration));
                }
            }
        }

        /// <summary>
        /// Fading stops the source but leaves the id registered until StopAudioSource is called for
        /// it.
        /// </summary>
        public void FadeoutAudioSource(string id, float duration = 1)
        {
            if (playUntilStopSources.ContainsKey(id))
            {
                AudioSource source = playUntilStopSources[id];
                StartCoroutine(FadeoutCoroutine(source, duration));
            }
        }
        
        public void StopAudioSource(string id)
        {
            if (playUntilStopSources.ContainsKey(id))
            {
                // Stopping the source lets its PlayUntilStoppedCoroutine finish on the next frame
                // and return the source to its pool. Any pending timed stop for the id is
                // cancelled below.
                playUntilStopSources[id].Stop();
                playUntilStopSources.Remove(id);
            }

            if (playUntilStopDurationCoroutines.ContainsKey(id))
            {
                StopCoroutine(playUntilStopDurationCoroutines[id]);
                playUntilStopDurationCoroutines.Remove(id);
            }
        }
        
        public static void ClickSound()
        {
            PlayClipAtCamera("click");
        }

        public static void PlayError()
        {
            PlayClipAtCamera("error");
        }

        /// <summary>
        /// The object sits 5 units above the free camera's ground point or the player unit; if
        /// neither is available it stays where it is. Only the camera's yaw is copied, so left and
        /// right follow the view while camera pitch is ignored.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            CameraScript cam = CameraScript.Instance;
            
            if (cam != null && CameraScript.Instance.CurrentlyFreeCamera)
            {
                transform.position = CameraScript.Instance.GroundPosition + (Vector3.up * 5);
            }
            else if (playerUnitTransform != null)
            {
                transform.position = playerUnitTransform.position + (Vector3.up * 5);
            }
            
            if (cam != null)
            {
                transform.eulerAngles = new Vector3(0, cam.transform.eulerAngles.y, 0);
            }

            MusicManager.Simulate(deltaTime, unscaledTime);
            AmbianceManager.Simulate(deltaTime, unscaledTime);
        }

        public MusicManager MusicManager { get; private set; }
        /// <summary>
        /// The listener point, which AmbianceManager uses to measure city distance.
        /// </summary>
        public WorldPosition Position => WorldPosition.FromVector3(transform.position);

        public AmbianceManager AmbianceManager { get; private set; }

        /// <summary>
        /// Both public overloads check the name and clip before calling the factory, so no pooled
        /// source is taken for names that resolve to nothing. This overload uses the given pitch
        /// position; the next one uses a random value.
        /// </summary>
        public AudioSource GetSetupAudioSource(string name, Func<AudioSource> getFreeSource, float pitchNormalized)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            AudioClipData data = audioDefs.GetClipData(name);

            if (data == null || data.audioFile == null)
            {
                return null;
            }
            
            return GetSetupAudioSource(data, getFreeSource, pitchNormalized);
        }
        
        public AudioSource GetSetupAudioSource(string name, Func<AudioSource> getFreeSource)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            
            AudioClipData data = audioDefs.GetClipData(name);

            if (data == null || data.audioFile == null)
            {
                return null;
            }
            
            return GetSetupAudioSource(data, getFreeSource, RandomGenerator.Instance.GetRandomValue());
        }
        
        private AudioSource GetSetupAudioSource(AudioClipData data, Func<AudioSource> getFreeSource, float pitchNormalized)
        {
            AudioSource source = getFreeSource();
            source.clip = data.audioFile;
            source.volume = data.volume;
            // A missing pitch range means pitch 1. Otherwise the normalized value selects a point
            // inside the configured range.
            source.pitch = data.pitch == null ? 1f : data.pitch.Lerp(pitchNormalized);
            
            return source;
        }

        /// <summary>
        /// Hearing moves to this object, because the main camera's AudioListener is disabled and a
        /// new one is added here; Unity expects a single active listener. audioDefs has to exist
        /// before AmbianceManager is built, because its constructor can reach GetSetupAudioSource
        /// through Instance, which already returns this object.
        /// </summary>
        private void Init()
        {
            worldPositionSoundHeight = 0;
            audioDefs = new AudioDefs();
            MusicManager = new MusicManager(this);
            AmbianceManager = new AmbianceManager(this, audioMixer);
            Camera.main.gameObject.GetComponent<AudioListener>().enabled = false;
            gameObject.AddComponent<AudioListener>();
            PubsubManager.Instance.onPlayerUnitSet += SetPlayerUnitObj;
        }

        protected void PlayClipAtPointInternal(string audioKey, Vector3 position)
        {
            PlayUntilDone(audioKey, () => GetFreeWorldSource(position), WorldPlayFinished);
        }

        protected void PlayClipAtCameraInternal(string audioKey, Action onComplete = null)
        {
            // The caller's onComplete runs before the source is returned to the camera pool.
            PlayUntilDone(audioKey, GetFreeCameraSource, src =>
            {
                onComplete?.Invoke();
                CameraPlayFinished(src);
            });
        }

        protected void PlayClipAtCameraInternal(string audioKey, float pitchNormalized, Action onComplete = null)
        {
            PlayUntilDone(audioKey, GetFreeCameraSource, pitchNormalized, src =>
            {
                onComplete?.Invoke();
                CameraPlayFinished(src);
            });
        }
        
        protected AudioSource PlayUntilDone(string name, Func<AudioSource> getFreeSource, float pitchNormalized, Action<AudioSource> onDone)
        {
            AudioSource source = GetSetupAudioSource(name, getFreeSource, pitchNormalized);

            if (source != null)
            {
                source.loop = false;
                StartCoroutine(PlayUntilDoneCoroutine(source, onDone));
            }

            return source;
        }
        
        protected AudioSource PlayUntilDone(string name, Func<AudioSource> getFreeSource, Action<AudioSource> onDone)
        {
            AudioSource source = GetSetupAudioSource(name, getFreeSource);

            if (source != null)
            {
                source.loop = false;
                StartCoroutine(PlayUntilDoneCoroutine(source, onDone));
            }

            return source;
        }

        /// <summary>
        /// Waiting one clip length and then polling isPlaying also covers playback that runs longer
        /// than the clip, such as at a pitch below 1.
        /// </summary>
        protected IEnumerator PlayUntilDoneCoroutine(AudioSource source, Action<AudioSource> onDone)
        {
            source.Play();
            yield return new WaitForSeconds(source.clip.length);
            while (source.isPlaying)
            {
                yield return null;
            }
            onDone(source);
        }

        protected IEnumerator PlayUntilStoppedCoroutine(AudioSource source, Action<AudioSource> onDone)
        {
            source.Play();
            while (source.isPlaying)
            {
                yield return null;
            }
            onDone(source);
        }
        
        /// <summary>
        /// The first yield delays the first volume change by one frame. Time is advanced with
        /// unscaled frame time, so fades continue while game time is paused. Example: with
        /// origVolume 0.8 and duration 1, the volume is 0.4 after 0.5 seconds. The reduced volume
        /// is overwritten when the pooled source is set up again.
        /// </summary>
        protected IEnumerator FadeoutCoroutine(AudioSource source, float duration)
        {
            float time = 0;
            float origVolume = source.volume;
            while (time < duration)
            {
                yield return null;
                source.volume = Mathf.Clamp(Mathf.Lerp(origVolume, 0, time / duration), 0, origVolume);
                time += SystemsManager.Instance == null ? Time.unscaledDeltaTime : SystemsManager.Instance.TimeManager.unscaledFrameTime;
            }

            source.Stop();
        }

        /// <summary>
        /// New world sources are grouped under one lazily created root placed at the origin with
        /// identity rotation and unit scale.
        /// </summary>
        protected AudioSource GetFreeWorldSource(Vector3 position)
        {
            AudioSource source;

            if (worldAudioSources.Count > 0)
            {
                source = worldAudioSources.Dequeue();
            }
            else
            {
                source = Instantiate(worldSourcePrefab);
                if (worldSourcesParent == null)
                {
                    worldSourcesParent = new GameObject("WorldAudioSources").transform;
                    worldSourcesParent.position = Vector3.zero;
                    worldSourcesParent.eulerAngles = Vector3.zero;
                    worldSourcesParent.localScale = Vector3.one;
                }
                source.transform.SetParent(worldSourcesParent);
            }

            source.transform.position = position;
            return source;
        }

        protected void WorldPlayFinished(AudioSource source)
        {
            source.Stop();
            worldAudioSources.Enqueue(source);
        }

        protected AudioSource GetFreeCameraSource()
        {
            if (cameraAudioSources.Count > 0)
            {
                return cameraAudioSources.Dequeue();
            }

            // Camera sources are parented to this object at its local origin, so they move with
            // the listener.
            AudioSource source = Instantiate(cameraSourcePrefab);
            source.transform.SetParent(transform);
            source.transform.localPosition = Vector3.zero;
            return source;
        }

        protected void CameraPlayFinished(AudioSource source)
        {
            source.Stop();
            cameraAudioSources.Enqueue(source);
        }

        /// <summary>
        /// Units with no game object are ignored, and the previous transform is kept.
        /// </summary>
        protected void SetPlayerUnitObj(Unit unit)
        {
            GameObject unitGameObj = GameUtils.GetMapEntityGameobj(unit);
            if (unitGameObj != null)
            {
                playerUnitTransform = unitGameObj.transform;
            }
        }

        protected IEnumerator StopPlayingInSeconds(string id, float time)
        {
            // WaitForSeconds uses scaled time, so timed stops stretch or pause along with the
            // game's time scale.
            yield return new WaitForSeconds(time);
            StopAudioSource(id);
        }
    }
}
