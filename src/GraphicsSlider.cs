/*
 * Small Unity behaviours for UI and scene presentation: forwarding pointer clicks to an ancestor
 * handler, randomizing light colour and animation speed, matching one rect to another, pinning a
 * marker to a world point or the screen edge, a typewriter-style opening story read from config,
 * lightning rays, localized text, title-screen carts driven along a route, a blinking canvas group
 * and weather particles. The classes stand alone, except that StoryScreenScript runs
 * StorySectionScript.ShowPart once per configured paragraph. It also clears the section with
 * DisableAll before starting and again when the story ends or is skipped. Several coroutines wait
 * on unscaled or realtime clocks, so they keep running when Time.timeScale changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using System;
using Infrastructure;
using TMPro;
using System.Collections;

namespace RalsaNo {
    /// <summary>
    /// Lets a child with its own click handler pass the click on to the nearest click handler above
    /// it, so the parent still reacts.
    /// </summary>
    public class PropagateClickScript : MonoBehaviour, IPointerClickHandler
    {
        public virtual void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The search starts at the parent because GetComponentInParent also checks the object
            // itself and would find this script. The cast to MonoBehaviour gives access to the
            // handler's gameObject.
            var parentButton = transform.parent?.GetComponentInParent<IPointerClickHandler>() as MonoBehaviour;
            // ExecuteHierarchy starts at that object and walks upward until some handler accepts
            // the click.
            if (parentButton != null) ExecuteEvents.ExecuteHierarchy(parentButton.gameObject, eventData, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// Adds the forwarder to the handler's GameObject at most once. It does nothing when p is
        /// not a MonoBehaviour.
        /// </summary>
        public static void AddPropagateClicks(IPointerClickHandler p)
        {
            GameObject go = (p as MonoBehaviour)?.gameObject;

            if (go == null) return;
            // Prevents a second forwarder, which would send the same click upward twice.
            if (go.GetComponent<PropagateClickScript>() != null) return;
            
            go.AddComponent<PropagateClickScript>();
        }
    }

    public class RandomLightColor : MonoBehaviour
    {
        public Light light;
        public Color[] colors;
        private Transform cameraTransform;

        void Start()
        {
            // Random.Range with int arguments excludes the maximum, so three colours give index 0,
            // 1 or 2. An empty array makes the index out of range.
            light.color = colors[UnityEngine.Random.Range(0, colors.Length)];
        }

        void LateUpdate()
        {
        }
    }

    public class RandomizeAnimationSpeed : MonoBehaviour
    {
        /// <summary>
        /// Lower and upper bounds of the speed multiplier applied to the animator and the
        /// particles.
        /// </summary>
        [SerializeField] private Vector2 range = new Vector2(0.8f, 1.2f);
        [SerializeField] private bool recalc = true;
        /// <summary>
        /// Lower and upper bounds, in real seconds, between re-rolls of the speed.
        /// </summary>
        [SerializeField] private Vector2 recalcTime = new Vector2(5f, 8f);
        [SerializeField] private Animator animator;
        [SerializeField] private ParticleSystem[] particleSystems;
        
        void Start()
        {
            DoRandomSpeed();
        }

        void OnEnable()
        {
            // Started in OnEnable because Unity stops a behaviour's coroutines when it is
            // disabled; re-enabling restarts the loop. Start, with the first roll, runs only once.
            if (recalc) StartCoroutine(RecalcCoroutine());
        }

        private void DoRandomSpeed()
        {
            // One value is shared by the animator and every particle system, so they stay in step.
            float speed = RandomGenerator.StaticFloat(range.x, range.y);
            animator.speed = speed;
            
            foreach (ParticleSystem item in particleSystems) {
                // MainModule is a struct, but writes through the copy still reach the particle
                // system.
                ParticleSystem.MainModule main = item.main;
                main.simulationSpeed = speed;
            }
        }

        private System.Collections.IEnumerator RecalcCoroutine()
        {
            while (true) {
                // WaitForSecondsRealtime ignores Time.timeScale.
                yield return new WaitForSecondsRealtime(RandomGenerator.StaticFloat(recalcTime.x, recalcTime.y));
                DoRandomSpeed();
            }
        }
    }

    /// <summary>
    /// ExecuteAlways makes Awake and Update run in the editor as well, so the match is visible
    /// while editing.
    /// </summary>
    [ExecuteAlways]
    public class ResizeToOtherRect : MonoBehaviour
    {
        public RectTransform otherRect;
        private RectTransform rect;

        void Awake()
        {
            rect = transform as RectTransform;
            
            // With both anchors at one point, sizeDelta equals the real size, and a centred pivot
            // makes position refer to the rect's centre.
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            
            if (otherRect == null) return;
            
            rect.position = otherRect.rect.center;
            rect.sizeDelta = otherRect.rect.size;
        }
        
        void Update()
        {
            if (otherRect == null) return;
            // rect.center is relative to otherRect's pivot, so the other transform's world
            // position is added to it.
            rect.position = otherRect.rect.center + (Vector2) otherRect.transform.position;
            rect.sizeDelta = otherRect.rect.size;
        }
    }

    /// <summary>
    /// Keeps a UI element over a world point while that point is on screen. Otherwise the element
    /// moves to the screen edge in the point's direction.
    /// </summary>
    public class ShowRelDirectionFromCamera : MonoBehaviour
    {
        private Camera myCamera;
        private RectTransform myTransform;
        private Vector3 targetPos;
        private Coroutine updateCoroutine;

        /// <summary>
        /// Can be called again to change the target. Only the first call starts the update loop.
        /// </summary>
        public void SetPosition(Vector3 pos)
        {
            myTransform = (RectTransform) transform;
            myCamera = Camera.main;
            targetPos = pos;
            
            if (updateCoroutine == null) updateCoroutine = StartCoroutine(UpdatePosition());
        }

        protected IEnumerator UpdatePosition()
        {
            while (true) {
                Vector3 viewport = myCamera.WorldToViewportPoint(targetPos);
                
                // Viewport x and y lie between 0 and 1 inside the screen, and z > 0 means the
                // point is in front of the camera.
                if (viewport.z > 0 && viewport.x >= 0 && viewport.y >= 0 && viewport.x <= 1 && viewport.y <= 1) {
                    // Show exactly where it is
                    myTransform.anchorMin = myTransform.anchorMax = viewport;
                    myTransform.anchoredPosition = Vector2.zero;
                    yield return null;
                    continue;
                }

                // Behind camera if z value is 0
                Vector2 posFromCenter = ((Vector2) viewport - new Vector2(0.5f, 0.5f)) * (viewport.z > 0 ? 1f : -1f);
                // The largest offset from the centre is scaled to ±1, which puts the point on the
                // screen border. For viewport (1.5, 0.75, z 5): offset (1, 0.25), max 1, newPos
                // (1, 0.625), and after the clamp (0.97, 0.625).
                float maxValue = Mathf.Max(Mathf.Abs(posFromCenter.x), Mathf.Abs(posFromCenter.y));
                Vector2 newPos = (posFromCenter / maxValue + Vector2.one) / 2f;
                // The margins keep the marker a little inside the screen edges.
                newPos = new Vector2(Mathf.Clamp(newPos.x, 0.03f, 0.97f), Mathf.Clamp(newPos.y, 0.05f, 0.95f));
                myTransform.anchorMin = myTransform.anchorMax = newPos;
                myTransform.anchoredPosition = Vector2.zero;

                yield return null;
            }
        }
    }

    /// <summary>
    /// Plays the configured opening story paragraph by paragraph, then starts a new game. Escape
    /// skips to the game at any point.
    /// </summary>
    public class StoryScreenScript : MonoBehaviour
    {
        [SerializeField] protected StorySectionScript paragraphScript;
        
        public float speed = 15f;

        
        private Coroutine storyCoroutine;
        
        void Start()
        {
            paragraphScript.DisableAll();
            storyCoroutine = StartCoroutine(StoryCoroutine());
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape)) StartGame();
        }

        private IEnumerator StoryCoroutine()
        {
            yield return null;
            yield return null;
            
            // Without an opening-story section the game starts at once.
            ConfigEntity storyConfig = GameConfig.Config.GetChild("config.opening-story", false);
            
            if (storyConfig == null) {
                StartGame();
                yield break;
            }
            
            float speed = GameConfig.Config.GetValue<float>("display.dialogues.text-speed");
            // A text speed of 0 is treated as unset and replaced by 20 characters per second.
            if (speed == 0) speed = 20f;
            
            // Each paragraph, including its pauses, plays to completion before the next one, with
            // a frame in between.
            foreach (ConfigEntity paragraphConfig in storyConfig.GetChild("paragraphs", false).GetChildEntities()) {
                yield return paragraphScript.ShowPart(paragraphConfig, speed);
                yield return null;
            }
            
            StartGame();
        }

        private void StartGame()
        {
            // Cleanup runs only while the story coroutine is still set. Later calls skip it but
            // still start the game.
            if (storyCoroutine != null) {
                paragraphScript.DisableAll();
                StopCoroutine(storyCoroutine);
                storyCoroutine = null;
            }
            
            Debug.Log("Starting Game");
            
            GameStarterScript.StartNewGame();
        }
    }

    /// <summary>
    /// Shows one story paragraph line by line with a typewriter reveal, click-to-skip and
    /// configured pauses.
    /// </summary>
    public class StorySectionScript : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI partPrefab;
        [SerializeField] protected RectTransform partsParent;
        
        /// <summary>
        /// Parallel arrays: the hidden text object for each line and the pause that follows it.
        /// </summary>
        private TextMeshProUGUI[] parts;
        private float[] delays;

        public void DisableAll()
        {
            // Removes the lines shown earlier so every paragraph starts on an empty parent.
            partsParent.DestroyChildren();
        }

        public IEnumerator ShowPart(ConfigEntity partConfig, float speed)
        {
            DisableAll();
            
            // A pause-before of 0, the default, returns without waiting any frames.
            yield return WaitDelay(partConfig.GetValueOrDefault("pause-before", 0f));

            // Part with texts = "paragraph"
            var texts = partConfig.GetChild("texts", false).GetChildEntities().ToList();
            parts = new TextMeshProUGUI[texts.Count];
            delays = new float[texts.Count];
            
            for (int i = 0; i < texts.Count; i++) {
                // All lines are created first and kept inactive; ShowText reveals them in order.
                parts[i] = Utils.InstantiateChild(partPrefab, partsParent);
                
                // For a paragraph keyed "p1" and a text keyed "t2", the lookup key is
                // "opening-story.p1.t2".
                parts[i].text = TextUtils.GetText("opening-story." + partConfig.Key + "." + texts[i].Key);
                parts[i].gameObject.SetActive(false);
                
                delays[i] = texts[i].GetValueOrDefault("pause-after", 0f);
            }

            yield return ShowPart(parts, delays, speed);
            yield return WaitDelay(partConfig.GetValueOrDefault("pause-after", 0f));
        }
        
        private IEnumerator ShowPart(TextMeshProUGUI[] partTexts, float[] partDelays, float speed)
        {
            for (int i = 0; i < partTexts.Length; i++) {
                yield return ShowText(partTexts[i], speed);
                yield return WaitDelay(partDelays[i]);
            }
        }

        /// <summary>
        /// charTimer gains textSpeed units per second, and each whole unit above 1 reveals one
        /// character. At speed 20 and a 0.1 s frame the timer reaches 2: one character is shown,
        /// the timer drops to 1, and the loop stops because 1 is not greater than 1.
        /// </summary>
        private IEnumerator ShowText(TextMeshProUGUI txt, float textSpeed)
        {
            int charIndex = 0;
            float charTimer = 0;
            // A sound plays at most once per frame that reveals text. audioTimer starts at 0, so
            // the first frame plays and sets it to 2, then it drops to 1. The next frame skips
            // playback and drops it to 0, so sounds fall on alternating revealing frames.
            int audioDelay = 2;
            int audioTimer = 0;
            
            txt.maxVisibleCharacters = 0;
            txt.gameObject.SetActive(true);
            
            // Maps each configured set of pause characters to its pause in seconds. It is built
            // again on every call.
            var pauseCharDictionary =
                GameConfig.Config.ParseDictionary<ConfigEntity>("display.dialogues.pause-characters").ToDictionary(x => x.Value.GetValue<string>("chars"),
                    x => x.Value.GetValue<float>("pause"));
            
            while (true) {
                charTimer += Time.unscaledDeltaTime * textSpeed;
                bool didSound = false;

                while (charTimer > 1) {
                    int charCode = txt.text[charIndex++];
                    txt.maxVisibleCharacters = charIndex;
                    
                    if (!didSound) {
                        if (audioTimer <= 0) {
                            // The character code picks a value between 0 and 1. For 'a' (97): 9409
                            // % 78 = 49, and 49 / 77 ≈ 0.64.
                            AudioManager.PlayDialogueAudio("dialogue-audio", (charCode * charCode % 78) / 77f);
                            
                            audioTimer = audioDelay;
                        }
                        
                        --audioTimer;
                        
                        didSound = true;
                    }

                    // The reveal ends when the count reaches the number of characters in the
                    // TextMeshPro text info.
                    if (charIndex >= txt.textInfo.characterCount) {
                        yield break;
                    }
                    
                    --charTimer;

                    // Each set containing the character just shown subtracts pause × speed. A
                    // pause of 0.5 at speed 20 removes 10 units, which delays the next reveal by
                    // 0.5 s.
                    foreach (var kvp in pauseCharDictionary) {
                        if (!kvp.Key.Contains(txt.text[charIndex - 1])) continue;
                        charTimer -= kvp.Value * textSpeed;
                    }
                }

                if (IsSkipKey()) {
                    // A click gives a huge timer, so the next frame reveals every remaining
                    // character at once.
                    charTimer = 9999999;
                }

                yield return null;
            }
        }
        
        /// <summary>
        /// Counts down in unscaled time. A click ends the wait early.
        /// </summary>
        public IEnumerator WaitDelay(float delay)
        {
            if (delay == 0) yield break;
            // Waiting one frame first gives a new frame, so the click that skipped the previous
            // text is not counted again here.
            yield return null;
            
            while (!IsSkipKey() && delay > 0) {
                yield return null;
                delay -= Time.unscaledDeltaTime;
            }
        }

        public bool IsSkipKey()
        {
            // True only in the frame where the left or right mouse button goes down.
            return Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1);
        }
    }

    /// <summary>
    /// Thin wrapper that creates a lightning ray from a prefab and hands source and destination to
    /// its bolt script.
    /// </summary>
    public class TeslaElectricityScript : MonoBehaviour
    {
        [SerializeField] private MyLightningBoltScript lightningBolt;
        
        public static TeslaElectricityScript CreateRay(Vector3 source, Vector3 destination, Transform parent)
        {
            // Instantiates the prefab that ResourceLoader returns for folder "Prefabs" and name
            // "TeslaElectricityPrefab".
            TeslaElectricityScript ray = Instantiate(ResourceLoader<TeslaElectricityScript>.GetResource("Prefabs", "TeslaElectricityPrefab"));
            ray.transform.SetParent(parent);
            ray.Initialize(source, destination);
            
            return ray;
        }

        public void UpdatePositions(Vector3 source, Vector3 destination)
        {
            lightningBolt.UpdatePositions(source, destination);
        }
        
        public void ReInitialize(Vector3 source, Vector3 destination)
        {
            Initialize(source, destination);
        }
        
        protected void Initialize(Vector3 source, Vector3 destination)
        {
            lightningBolt.Initialize(source, destination);
        }
    }

    /// <summary>
    /// Stretches a ray between two world positions at a given height. Every LateUpdate it rolls the
    /// ray around its length to face the camera.
    /// </summary>
    public class TeslaElectricityScriptOld : MonoBehaviour
    {
        [SerializeField] private Transform rayDirectionTransform;
        [SerializeField] private Transform rayTransform;

        
        private Transform cameraTransform;

        void Start()
        {
            cameraTransform = Camera.main.transform;
        }
        
        void LateUpdate()
        {
            RotateToCameraRelative();
        }
        
        public static TeslaElectricityScriptOld CreateRay(WorldPosition source, WorldPosition destination, float height, Transform parent)
        {
            TeslaElectricityScriptOld ray = Instantiate(ResourceLoader<TeslaElectricityScriptOld>.GetResource("Prefabs", "TeslaElectricityPrefab"));
            ray.transform.SetParent(parent);
            ray.Initialize(source, destination, height);
            
            return ray;
        }
        
        protected void Initialize(WorldPosition source, WorldPosition destination, float height)
        {
            Vector3 srcPos = source.ToVector3(height);
            Vector3 destPos = destination.ToVector3(height);

            Vector3 newPos = destPos - srcPos;
            float magnitude = newPos.magnitude;

            Vector3 middlePos = Vector3.Lerp(srcPos, destPos, 0.5f);
            rayDirectionTransform.position = middlePos;
            // Pointing the right axis along the negated direction makes the ray's x extent run
            // between the two ends.
            rayDirectionTransform.right = -newPos;
            
            // The x scale grows linearly with the distance: a distance of 30 gives 2.
            rayDirectionTransform.localScale = new Vector3(magnitude / 15f, rayDirectionTransform.localScale.y, rayDirectionTransform.localScale.z);
        }

        protected void RotateToCameraRelative()
        {
            Vector3 cameraRelativeToZero = cameraTransform.position - rayTransform.position;
            // This is the angle between the camera offset and its horizontal projection, that is,
            // the camera's elevation seen from the ray, from 0 to 90.
            float angle = Vector3.Angle(new Vector3(cameraRelativeToZero.x, 0, cameraRelativeToZero.z), cameraRelativeToZero);

            Plane plane = new Plane(rayDirectionTransform.forward, rayTransform.position);
            
            float horizontalDistancanceMin = 5f;
            float horizontalDistancanceAbs = Mathf.Abs(plane.GetDistanceToPoint(cameraTransform.position));
            // Within 5 units of the ray's plane the angle blends toward 90. At 2.5 units it sits
            // halfway between 90 and the elevation.
            if (horizontalDistancanceAbs < horizontalDistancanceMin) {
                float minDistancePercent = horizontalDistancanceAbs / horizontalDistancanceMin;
                angle = Mathf.Lerp(90f, angle, minDistancePercent);
            }
            
            // On the other side of the plane the angle is mirrored, so the ray keeps facing the
            // camera.
            if (plane.GetSide(cameraTransform.position)) angle = 180 - angle;

            rayTransform.localEulerAngles = new Vector3(angle, 0, 0);
        }
        
        /// <summary>
        /// Alternative roll based on the camera's pitch and the z distance, with each step logged.
        /// </summary>
        protected void RotateToCamera()
        {
            Vector3 cameraRotationVectorEuler = new Vector3(rayTransform.eulerAngles.x, 0, 0);
            Vector3 cameraEuler = cameraTransform.eulerAngles;
            cameraRotationVectorEuler.x = cameraEuler.x;
            
             Debug.Log("NewEuler from camera: " + cameraRotationVectorEuler.x);
            
            float zMinDifference = 5f;
            float zDifference = cameraTransform.position.z - rayTransform.position.z;
            float zAbsDifference = Mathf.Abs(zDifference);
            if (zAbsDifference < zMinDifference)
            {
                float minDistancePercent = zAbsDifference / zMinDifference;
                
                float rotationToLerpTo = cameraEuler.x;
                cameraRotationVectorEuler.x = Mathf.Lerp(90f, rotationToLerpTo, minDistancePercent);
            }
            
            Debug.Log("NewEuler before flipping: " + cameraRotationVectorEuler.x + "\nZDiff: " + zDifference);
            
            // When the camera is further along +z than the ray, the angle is mirrored.
            if (zDifference > 0) cameraRotationVectorEuler.x = 180 - cameraRotationVectorEuler.x;

            Debug.Log("Setting Euler: " + cameraRotationVectorEuler);

            rayTransform.eulerAngles = cameraRotationVectorEuler;
        }
    }
    
    /// <summary>
    /// Fills a TextMeshPro label from a text key, with highlighted parts in green.
    /// </summary>
    public class TextFromKey : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI textComponent;
        [SerializeField] protected string key;

        void Start()
        {
            // Falls back to a text component on the same object.
            if (textComponent == null) textComponent = GetComponent<TextMeshProUGUI>();

            // An empty key leaves the text set in the editor untouched.
            if (string.IsNullOrEmpty(key)) return;

            if (textComponent == null) {
                Utils.LogException("Text component null in TextFromKey. Object: " + gameObject.GetFullObjectPathName());
                return;
            }
            
            textComponent.text = TextUtils.FormatHighlight(key.GetText(), "#85E29B");
        }

        public void SetText(string text)
        {
            // Clearing the key means that when this runs before Start, Start returns early and
            // does not overwrite the text.
            key = null;
            textComponent.text = text;
        }
    }

    public class TitleScreenCartsScript : MonoBehaviour
    {
        [SerializeField] protected TransportCartScript cartPrefab;
        [SerializeField] protected GameObject[] resourcePrefabs;
        [SerializeField] protected Transform[] routeTransforms;
        /// <summary>
        /// Each Vector2 holds the minimum and maximum for its random value.
        /// </summary>
        [SerializeField] protected Vector2 timeBetweenCarts;
        [SerializeField] protected Vector2 spawnsPerBurst;
        [SerializeField] protected Vector2 timeBetweenBursts;
        [SerializeField] protected Vector3 cartOffset;
        [SerializeField] protected float speed;

        private Vector3[] route;

        private RangeValue rtimeBetweenCarts;
        private RangeValue rspawnsPerBurst;
        private RangeValue rtimeBetweenBursts;
        
        IEnumerator Start()
        {
            rtimeBetweenCarts = new RangeValue(timeBetweenCarts.x, timeBetweenCarts.y);
            rspawnsPerBurst = new RangeValue(spawnsPerBurst.x, spawnsPerBurst.y);
            rtimeBetweenBursts = new RangeValue(timeBetweenBursts.x, timeBetweenBursts.y);
            
            // Route points are captured once in world space with the offset added. Later moves of
            // the route transforms are not followed.
            route = routeTransforms.Select(x => x.position + cartOffset).ToArray();

            yield return null; // wait until owner objects are initialized
            while (true) {
                int resourceIndex = UnityEngine.Random.Range(0, resourcePrefabs.Length);
                var spawnCount = rspawnsPerBurst.GetRandomInt();
                
                // The carts of one burst share a single resource prefab. A count of 0 or less
                // spawns nothing for that burst.
                for (int i = spawnCount; i > 0; --i) {
                    StartCoroutine(SpawnCart(resourcePrefabs[resourceIndex]));

                    // No wait follows the last cart. For 3 carts: spawn, wait, spawn, wait, spawn,
                    // then the burst wait.
                    if (i == 1) break;

                    yield return new WaitForSecondsRealtime(rtimeBetweenCarts.GetRandomFloat());
                }
                
                yield return new WaitForSecondsRealtime(rtimeBetweenBursts.GetRandomFloat());
            }
        }

        /// <summary>
        /// Moves one cart along the route at speed units per unscaled second and destroys it at the
        /// final point. The route needs at least two points.
        /// </summary>
        private IEnumerator SpawnCart(GameObject resourcePrefab)
        {
            Vector3 pos = route[0];
            int nextIndex = 1;
            Vector3 nextPos = route[nextIndex];

            TransportCartScript cart = Instantiate(cartPrefab, transform);
            Utils.InstantiateChild(resourcePrefab, cart.ContentsPlaceholder);
            
            while (nextIndex < route.Length) {
                cart.transform.position = pos;

                Vector3 diff = nextPos - pos;
                // The cart faces its next waypoint.
                cart.transform.forward = diff;

                yield return null;
                
                // MoveTowards never overshoots nextPos, so the check below can detect arrival.
                pos = Vector3.MoveTowards(pos, nextPos, speed * Time.unscaledDeltaTime);

                if (Utils.Vectors3Equal(pos, nextPos)) {
                    // Snaps onto the waypoint, then targets the next one or finishes.
                    pos = nextPos;

                    if (++nextIndex >= route.Length) break;
                    nextPos = route[nextIndex];
                } 
            }
            
            Destroy(cart.gameObject);
        }
    }

    /// <summary>
    /// Holds a canvas group fully visible for onTime, then fades it out and back in blinkAmount
    /// times, repeating while enabled.
    /// </summary>
    public class UIBlinking : MonoBehaviour
    {
        [SerializeField] protected CanvasGroup canvasGroup;
        [SerializeField] protected float blinkTime;
        [SerializeField] protected float onTime;
        [SerializeField] protected int blinkAmount = 1;

        protected float totalTime;

        protected void OnEnable()
        {
            totalTime = blinkTime + onTime;
            StartCoroutine(BlinkCoroutine());
        }

        protected void OnDisable()
        {
            // Disabling stops the coroutine mid-fade, so alpha is restored to fully visible.
            canvasGroup.alpha = 1f;
            StopAllCoroutines();
        }

        protected IEnumerator BlinkCoroutine()
        {
            while (true) {
                float time = 0f;
                while (time < onTime) {
                    // Time advances by TimeManager.UnscaledDeltaTimeEvenPaused.
                    time += TimeManager.UnscaledDeltaTimeEvenPaused;
                    canvasGroup.alpha = 1f;
                    yield return null;
                }

                time = 0;
                for (int i = 0; i < blinkAmount; ++i) {
                    while (time < blinkTime) {
                        time += TimeManager.UnscaledDeltaTimeEvenPaused;
                        
                        // Alpha follows a V shape: 1 at time 0, 0 at blinkTime/2, 1 at blinkTime.
                        // With blinkTime 1 and time 0.25: |0.25 − 0.5| / 0.5 = 0.5.
                        float targetAlpha = (Math.Abs(time - blinkTime / 2f)) / (blinkTime / 2f);
                        canvasGroup.alpha = targetAlpha;
                        yield return null;
                    }
                    time = 0;
                }
                yield return null;
            }
        }
    }

    public class WeatherEffectScript : MonoBehaviour
    {
        [SerializeField] private ParticleSystem[] particleSystems;
        /// <summary>
        /// Set by a gradual stop. Disabling the object also stops DestroyGradual, so OnDisable
        /// destroys the object instead.
        /// </summary>
        private bool shouldDestroy;

        private void OnDisable()
        {
            if (shouldDestroy) Destroy(gameObject);
        }

        public void StartEffect(bool prewarm)
        {
            foreach (ParticleSystem system in particleSystems) {
                if (prewarm) {
                    ParticleSystem.MainModule main = system.main;
                    main.loop = true;
                    // Prewarm only applies to looping systems, so both are set. The effect then
                    // starts as if it had already been running.
                    main.prewarm = true;
                }
                
                system.Play();
            }
        }
        
        public void StopEffectAndDestroy(bool gradual)
        {
            if (gradual) {
                foreach (ParticleSystem system in particleSystems) {
                    // StopEmitting stops new particles and lets existing ones finish their
                    // lifetime.
                    system.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }

                StartCoroutine(DestroyGradual());
                shouldDestroy = true;
                return;
            }
            
            Destroy(gameObject);
        }

        private IEnumerator DestroyGradual()
        {
            // WaitForSeconds uses scaled time, so the 10 seconds stretch with Time.timeScale.
            yield return new WaitForSeconds(10f);
            Destroy(gameObject);
        }
    }
}
