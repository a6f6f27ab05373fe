/*
 * Routes mouse and keyboard input each time Simulate runs: UI under the pointer is checked first,
 * so clicks over blocking UI never reach the map, then pressed mouse buttons become physics
 * raycasts whose IClickableMapScript hits go to registered click handlers. Key presses go to
 * per-KeyId or any-key handlers in two tiers: overriding handlers run even during interception,
 * normal ones only while no object intercepts keys. Hover enter and exit calls come from diffing
 * the UI elements under the pointer against the previous call's set. Helpers project the pointer
 * onto the floor, find colliders inside a drag rectangle and report edge scrolling.
 */
using Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// An input manager that allows clicking on clickable objects on the map and shifting the camera by moving the mouse/keyboard
    /// </summary>
    public class InputManager
    {
        public const int LeftMouseButton = 0;
        public const int RightMouseButton = 1;
        public const int MiddleMouseButton = 2;

        /// <summary>
        /// HandleMouseInput checks buttons in this order; several buttons pressed in one frame each
        /// dispatch separately.
        /// </summary>
        private static int[] MouseButtons = new int[] { LeftMouseButton, RightMouseButton, MiddleMouseButton };

        public delegate void MouseClickHandlerDelegate(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position);

        public Text mousePos;
        /// <summary>
        /// Both are read from the game config in the constructor and stay 0 when no config is
        /// loaded; GetMouseScreenEdgePosition then returns -1 only at coordinate exactly 0 and +1
        /// only exactly at the far edge.
        /// </summary>
        private float edgeScrollDistance;
        private float edgeScrollOvershootDistance;

        /// <summary>
        /// Interception is counted per holder: any added object blocks, adding the same object
        /// twice still needs only one release, and input flows again once every holder has
        /// released.
        /// </summary>
        private HashSet<object> clicksIntercepted = new HashSet<object>();
        private HashSet<object> keysIntercepted = new HashSet<object>();

        /// <summary>
        /// Per-key handler sets, removed when they empty; the Overrided dictionary's handlers still
        /// run while keys are intercepted.
        /// </summary>
        private Dictionary<KeyId, HashSet<Action>> onKeyPressed = new Dictionary<KeyId, HashSet<Action>>();
        private Dictionary<KeyId, HashSet<Action>> onKeyPressedOverrided = new Dictionary<KeyId, HashSet<Action>>();

        private HashSet<Action<KeyId>> onAnyKeyPressed = new HashSet<Action<KeyId>>();
        private HashSet<Action<KeyId>> onAnyKeyPressedOverrided = new HashSet<Action<KeyId>>();

        /// <summary>
        /// Keyed by mouse button index; a set is created on first registration and, unlike the key
        /// dictionaries, stays in place when it empties.
        /// </summary>
        private Dictionary<int, HashSet<MouseClickHandlerDelegate>> onMouseClicked = new Dictionary<int, HashSet<MouseClickHandlerDelegate>>();

        /// <summary>
        /// UI elements under the pointer during the previous Simulate call, compared with the
        /// current set to raise enter and exit once per transition.
        /// </summary>
        private HashSet<IHoverIgnoreBlocking> hoversWithMouseIn = new HashSet<IHoverIgnoreBlocking>();

        public static InputManager Instance { get; protected set; }
        public bool KeysIntercepted => keysIntercepted.Count > 0;
        public bool ClicksIntercepted => clicksIntercepted.Count > 0;

        /// <summary>
        /// Protected so instances come from CreateInstance, which keeps one shared Instance.
        /// </summary>
        protected InputManager()
        {
            if (GameConfig.Config != null)
            {
                edgeScrollDistance = GameConfig.Config.GetValue<float>("display.camera.edge-scroll-distance");
                edgeScrollOvershootDistance = GameConfig.Config.GetValue<float>("display.camera.edge-scroll-overshoot-distance");
            }
        }
        
        /// <summary>
        /// Input.GetKeyDown and GetMouseButtonDown are true only in the frame of the press, so a
        /// press is dispatched only if this runs during that frame. The Ctrl+F12 and Ctrl+F11
        /// screenshots are handled first, regardless of interception or a focused input field.
        /// </summary>
        public void Simulate()
        {
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F12))
            {
                GameUtils.TakeScreenshotNoUiAndSave();
            }
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F11))
            {
                GameUtils.TakeScreenshotWithUiAndSave();
            }
            
            // Clicks are dispatched before keys, so in a frame with both, click handlers run
            // first.
            HandleMouseInput();
            if (Input.anyKeyDown)
            {
                // In case a KeyInputField is selected, don't dispatch anything
                bool keyInputFieldSelected = false;
                // Typing into a focused InputField must not trigger bindings, so key dispatch is
                // skipped for the whole frame, overriding handlers included.
                GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
	            if (selected != null)
                {
		            var inputField = selected.GetComponent<InputField>();
		            if (inputField != null && inputField.isFocused)
                    {
			            keyInputFieldSelected = true;
		            }
	            }

                if (!keyInputFieldSelected)
                {
                    // Overriding handlers run first; one that calls InterceptKeys here stops the
                    // normal handlers in this same frame, because KeysIntercepted is read
                    // afterwards.
                    DispatchKeyPressed(onKeyPressedOverrided);
                    DispatchAnyKeyPressed(onAnyKeyPressedOverrided);

                    if (!KeysIntercepted)
                    {
                        DispatchKeyPressed(onKeyPressed);
                        DispatchAnyKeyPressed(onAnyKeyPressed);
                    }
                }
            }

            if (mousePos != null)
            {
                mousePos.text = "Mouse Position: " + Input.mousePosition;
            }

            // Gathered from every UI hit under the pointer, not only the topmost, so tracked
            // elements get hover calls whether or not they block clicks.
            var mouseOvers = GetElementsUnderMouse<IHoverIgnoreBlocking>();

            // Close ones that are no longer under the mouse
            foreach (var hover in hoversWithMouseIn)
            {
                // Exits are raised before enters. Example: previous {A, B}, now {B, C}: A gets
                // OnHoverExit, C gets OnHoverEnter, B gets neither.
                if (!mouseOvers.Contains(hover))
                {
                    hover.OnHoverExit();
                }
            }
            
            // Dispatch for all mouse overs
            foreach (var hover in mouseOvers)
            {
                if (!hoversWithMouseIn.Contains(hover))
                {
                    hover.OnHoverEnter();
                }
            }
            
            // Replace current list
            hoversWithMouseIn = mouseOvers;
        }

        /// <summary>
        /// If anyone intercepts mouse clicks, cancel dispatch to map scripts
        /// </summary>
        public void InterceptClicks(object obj)
        {
            clicksIntercepted.Add(obj);
        }

        public void ReleaseClicks(object obj)
        {
            clicksIntercepted.Remove(obj);
        }

        public void InterceptKeys(object obj)
        {
            keysIntercepted.Add(obj);
        }

        public void ReleaseKeys(object obj)
        {
            keysIntercepted.Remove(obj);
        }

        /// <summary>
        /// The HashSet ignores the same delegate registered twice for one key, so it still runs
        /// once per press.
        /// </summary>
        public void RegisterKeyPressed(KeyId key, Action action, bool overrideInterception = false)
        {
            var dict = overrideInterception ? this.onKeyPressedOverrided : this.onKeyPressed;
            if (!dict.ContainsKey(key))
            {
                dict[key] = new HashSet<Action>();
            }

            dict[key].Add(action);
        }

        /// <summary>
        /// Must use the same overrideInterception value as the registration, since each tier has
        /// its own dictionary; removing the last action drops the key entry.
        /// </summary>
        public void UnregisterKeyPressed(KeyId key, Action action, bool overrideInterception = false)
        {
            var dict = overrideInterception ? this.onKeyPressedOverrided : this.onKeyPressed;
            if (dict.ContainsKey(key))
            {
                dict[key].Remove(action);
                if (dict[key].Count == 0)
                {
                    dict.Remove(key);
                }
            }
        }

        /// <summary>
        /// Any-key handlers receive each KeyId whose bound key went down this frame, one call per
        /// KeyId.
        /// </summary>
        public void RegisterKeyPressed(Action<KeyId> action, bool overrideInterception = false)
        {
            var container = overrideInterception ? this.onAnyKeyPressedOverrided : this.onAnyKeyPressed;
            container.Add(action);
        }

        public void UnregisterKeyPressed(Action<KeyId> action, bool overrideInterception = false)
        {
            var container = overrideInterception ? this.onAnyKeyPressedOverrided : this.onAnyKeyPressed;
            container.Remove(action);
        }

        /// <summary>
        /// By default these polling helpers report false while any object intercepts keys; passing
        /// false for falseWhenIntercepted reads the raw key state.
        /// </summary>
        public bool IsKeyHeld(KeyId key, bool falseWhenIntercepted = true)
        {
            return Input.GetKey(KeyBindingUtils.GetKeycode(key)) && (!falseWhenIntercepted || !KeysIntercepted);
        }

        /// <summary>
        /// With falseWhenControl set, the key reads as not pressed while LeftControl is held.
        /// </summary>
        public bool IsKeyDown(KeyId key, bool falseWhenIntercepted = true, bool falseWhenControl = false)
        {
            if (falseWhenControl && Input.GetKey(KeyCode.LeftControl)) return false;
            return Input.GetKeyDown(KeyBindingUtils.GetKeycode(key)) && (!falseWhenIntercepted || !KeysIntercepted);
        }

        public bool IsUnityKeyDown(KeyCode key, bool falseWhenIntercepted = true)
        {
            return Input.GetKeyDown(key) && (!falseWhenIntercepted || !KeysIntercepted);
        }

        public bool IsUnityKeyHeld(KeyCode key, bool falseWhenIntercepted = true)
        {
            return Input.GetKey(key) && (!falseWhenIntercepted || !KeysIntercepted);
        }

        public void RegisterMouseClick(int mouseButton, MouseClickHandlerDelegate action)
        {
            if (!onMouseClicked.ContainsKey(mouseButton))
            {
                onMouseClicked[mouseButton] = new HashSet<MouseClickHandlerDelegate>();
            }

            onMouseClicked[mouseButton].Add(action);
        }

        public void UnregisterMouseClick(int mouseButton, MouseClickHandlerDelegate action)
        {
            onMouseClicked.GetOrDefault(mouseButton)?.Remove(action);
        }

        /// <summary>
        /// Unlike IsMouseDownStart, this ignores click interception and UI.
        /// </summary>
        public bool IsMouseHeld(int mouseButton)
        {
            return Input.GetMouseButton(mouseButton);
        }

        /// <summary>
        /// True only in the press frame, when no one intercepts clicks and the pointer is not over
        /// blocking UI.
        /// </summary>
        public bool IsMouseDownStart(int mouseButton)
        {
            return Input.GetMouseButtonDown(mouseButton) && !ClicksIntercepted && (EventSystem.current == null || !IsPointerOverBlockingUi());
        }

        /// <summary>
        /// Blocked if any UI hit has no OverrideClickBlocking on itself or a parent, or has one
        /// with shouldBlock set; false only when there are no hits or every hit is overridden as
        /// non-blocking.
        /// </summary>
        public static bool IsPointerOverBlockingUi()
        {
            if (EventSystem.current == null) return false;
            var pointerData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition,
            };

            var result = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, result);

            foreach (var hit in result)
            {
                var willOverrideAsNoBlocking = hit.gameObject.GetComponentInParent<OverrideClickBlocking>();
                if (willOverrideAsNoBlocking != null)
                {
                    // in this case, shouldn't block and don't do anything or just skip
                    if (willOverrideAsNoBlocking.shouldBlock)
                    {
                        // in this case, should block and return true
                        return true;
                    }
                    // else, have it be overridden as no block and move on

                }
                else
                {
                    // in this case, just have default as block and return true
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every component of type T on all UI hits under the pointer; duplicates collapse
        /// in the set, and the set is empty without an EventSystem.
        /// </summary>
        public static HashSet<T> GetElementsUnderMouse<T>()
        {
            var set = new HashSet<T>();
            if (EventSystem.current == null) return set;
            var pointerData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition,
            };

            var result = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, result);

            foreach (var hit in result)
            {
                foreach (var comp in hit.gameObject.GetComponents<T>())
                {
                    set.Add(comp);
                }
            }

            return set;
        }

        /// <summary>
        /// A second call logs an exception and returns the existing instance instead of replacing
        /// it; ClearInstance must run first to get a fresh one.
        /// </summary>
        public static InputManager CreateInstance()
        {
            if (Instance != null)
            {
                Utils.LogException("Creating input manager instance when one already exists");
                return Instance;
            }
            
            Instance = new InputManager();

            return Instance;
        }

        public static void ClearInstance()
        {
            Instance = null;
        }

        /// <summary>
        /// Unlike HandleMouseInput, no UI blocking check is made, but click interception still
        /// applies. The ray starts at worldPos.ToVector3(1000) and points straight down, so
        /// handlers get the map objects under that point as if clicked from above.
        /// </summary>
        public void HandleMinimapMouseClick(int button, WorldPosition worldPos)
        {
            if (!ClicksIntercepted)
            {
                Ray ray = new Ray(worldPos.ToVector3(1000), Vector3.down);
                HandleClick(button, ray, worldPos);
            }
        }

        /// <summary>
        /// Uses the live camera and pointer, with no UI or interception check.
        /// </summary>
        public IEnumerable<IClickableMapScript> GetObjectsUnderMouse()
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            return GetObjectsOfTypeForRay<IClickableMapScript>(ray);
        }

        private void HandleMouseInput()
        {
            // UI is checked first: when it blocks, no button is dispatched this frame even if
            // clicks are not intercepted.
            if (IsPointerOverBlockingUi()) return; // Mouse is over UI, don't do anything

            if (!ClicksIntercepted)
            {
                foreach (int button in MouseButtons)
                {
                    if (Input.GetMouseButtonDown(button))
                    {
                        // Ray and floor position come from the same pointer position, so handlers
                        // get a consistent pair.
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        WorldPosition worldPos = GetMapMousePosition();

                        HandleClick(button, ray, worldPos);
                    }
                }
            }
        }

        /// <summary>
        /// GetObjectsOfTypeForRay runs once per handler, so each handler receives its own list of
        /// hits.
        /// </summary>
        private void HandleClick(int button, Ray ray, WorldPosition worldPos)
        {
            if (onMouseClicked.ContainsKey(button))
            {
                // do a copy here to allow deregistering while it is being iterated over
                foreach (var action in new List<MouseClickHandlerDelegate>(onMouseClicked[button]))
                {
                    action(this.GetObjectsOfTypeForRay<IClickableMapScript>(ray), worldPos);
                }
            }
        }

        /// <summary>
        /// Works in two passes: intersect the pointer ray with the plane at height offset, then, if
        /// that grid cell's floor is raised, intersect again at floorHeight + offset. Example:
        /// offset 0.5 and a cell height of 2 give a second plane at 2.5; the cell under the second
        /// hit is not rechecked.
        /// </summary>
        public WorldPosition GetMapMousePositionWithOffset(float offset)
        {
            WorldPosition originalMousePosition = GetMapMousePosition(offset);

            // A first-pass miss yields (0, 0) instead of null; the second pass can still return
            // null.
            if(originalMousePosition == null)
            {
                return new WorldPosition(0, 0);
            }

            // When any manager in the chain is missing, the height counts as 0 and the first-pass
            // result is kept.
            var floorHeight = SystemsManager.Instance?.MapManager?.DisplayedMap?.FloorHeightManager?.GetHeight(originalMousePosition.ToGridPosition()) ?? 0f;
            if (floorHeight > 0f)
            {
                return GetMapMousePosition(floorHeight + offset);
            }

            return originalMousePosition;
        }
        
        /// <summary>
        /// Floor-aware pointer position with no extra offset.
        /// </summary>
        public WorldPosition GetMapMousePosition()
        {
            return GetMapMousePositionWithOffset(0);
        }

        /// <summary>
        /// Inside the edge band, or up to the overshoot distance past the screen, scrolling counts.
        /// Example: distance 10 and overshoot 5 give -1 for x from -5 to 10. This uses the window
        /// size, not the display resolution.
        /// </summary>
        public int GetMouseScreenEdgePosition(bool isX) // +1 right/top, -1 left/bottom, 0 otherwise
        {
            Vector2 mousePos = Input.mousePosition;
            if (isX)
            {
                if (mousePos.x <= edgeScrollDistance && mousePos.x >= -this.edgeScrollOvershootDistance) return -1;
                // The right edge mirrors the left: width 1920, distance 10 and overshoot 5 give +1
                // for x from 1910 to 1925. The left test runs first, so it wins on a window narrow
                // enough for both to match.
                float distFromRightEdge = Screen.width - mousePos.x;
                if (distFromRightEdge <= edgeScrollDistance && distFromRightEdge >= -this.edgeScrollOvershootDistance) return 1;
            }
            else
            {
                // Unity's mouse y grows upward from the bottom, so -1 is the bottom edge and +1
                // the top.
                if (mousePos.y <= edgeScrollDistance && mousePos.y >= -this.edgeScrollOvershootDistance) return -1;
                float distFromTopEdge = Screen.height - mousePos.y;
                if (distFromTopEdge <= edgeScrollDistance && distFromTopEdge >= -this.edgeScrollOvershootDistance) return 1;
            }
            return 0;
        }

        /// <summary>
        /// In third-person camera mode the pointer is ignored and a fixed viewport point, centred
        /// horizontally and 70% up the screen, is projected instead. Logs and returns null when the
        /// ray is parallel to the plane or points away from it.
        /// </summary>
        public WorldPosition GetMapMousePosition(float floorHeight)
        {
            var cameraScript = CameraScript.Instance;
            Vector2 mousePosition = Input.mousePosition;
            if (cameraScript.IsThird)
            {
                mousePosition = Camera.main.ViewportToScreenPoint(new Vector2(0.5f, 0.7f));
            }
            // Horizontal plane at height floorHeight; the name is the height, not a floor lookup.
            Plane plane = new Plane(Vector3.up, Vector3.up * floorHeight);

            Ray ray = Camera.main.ScreenPointToRay(mousePosition);
            float distance;

            if (!plane.Raycast(ray, out distance))
            {
                Debug.LogException(new LoggedException("Ray doesn't intersect with floor play???"));
                return null;
            }

            return WorldPosition.FromVector3(ray.GetPoint(distance));
        }

        /// <summary>
        /// Every IClickableMapScript on each collider's GameObject is added, so an object with
        /// several such components appears several times; duplicates are not removed.
        /// </summary>
        public List<IClickableMapScript> GetClicableObjectsInDrag(Vector2 screenStart, Vector2 screenEnd)
        {
            var list = new List<IClickableMapScript>();

            foreach (var collider in GetCollidersInDrag(screenStart, screenEnd))
            {
                foreach (var component in collider.GetComponents<IClickableMapScript>())
                {
                    list.Add(component);
                }
            }

            return list;
        }

        /// <summary>
        /// Either the given mouse button or the RotateCamera key starts a rotation; without an
        /// Instance only the mouse counts. The key check honours key interception, the mouse check
        /// does not.
        /// </summary>
        public static bool IsRotateStarted(int rotateMouseButton)
        {
            return Input.GetMouseButtonDown(rotateMouseButton) || Instance?.IsKeyDown(KeyId.RotateCamera) == true;
        }

        public static bool IsRotateHeld(int rotateMouseButton)
        {
            return Input.GetMouseButton(rotateMouseButton) || Instance?.IsKeyHeld(KeyId.RotateCamera) == true;
        }

        /// <summary>
        /// Two stages: a world box built from the drag's ground corners finds candidate colliders,
        /// then each is kept only if its bounds centre projects inside the screen rectangle. The
        /// world box spans the corners in X and Z and heights 0 to 4, so colliders lying entirely
        /// above 4 are never found.
        /// </summary>
        private IEnumerable<Collider> GetCollidersInDrag(Vector2 screenStart, Vector2 screenEnd)
        {
            var screenMin = Vector3.Min(screenStart, screenEnd);
            // WorldToScreenPoint gives depth from the camera as z, so the range 0 to farClipPlane
            // keeps only centres in front of the camera and within view distance.
            screenMin.z = 0;
            var screenMax = Vector3.Max(screenStart, screenEnd);
            screenMax.z = Camera.main.farClipPlane;

            var worldCorners = GetWorldCornersFromScreen(screenStart, screenEnd);
            var worldMin = new Vector3(float.MaxValue, 0, float.MaxValue);
            var worldMax = new Vector3(float.MinValue, 4f, float.MinValue);
            foreach (var corner in worldCorners)
            {
                worldMin.x = Mathf.Min(worldMin.x, corner.x);
                worldMin.z = Mathf.Min(worldMin.z, corner.z);
                worldMax.x = Mathf.Max(worldMax.x, corner.x);
                worldMax.z = Mathf.Max(worldMax.z, corner.z);
            }

            var halfExtents = (worldMax - worldMin) / 2;
            var worldCenter = worldMax - halfExtents;
            
            var screenExtents = screenMax - screenMin;
            var screenHalfExtents = screenExtents / 2;
            var screenCenter = screenMax - screenHalfExtents;
            // Bounds takes a full size, so screenExtents is passed as the size. Example: start
            // (100, 200), end (300, 50) give min (100, 50, 0), size (200, 150, far) and centre
            // (200, 125, far/2).
            var screenBounds = new Bounds(screenCenter, screenExtents);

            // Where is lazy, so the projection test runs when the caller enumerates, using the
            // camera as it is at that moment.
            return Physics.OverlapBox(worldCenter, halfExtents).Where(x =>
            {
                return IsColliderInScreenBounds(x, screenBounds);
            });
        }

        private bool IsColliderInScreenBounds(Collider collider, Bounds screenBounds)
        {
            var screenCenter = Camera.main.WorldToScreenPoint(collider.bounds.center);
            return screenBounds.Contains(screenCenter);
        }
        
        /// <summary>
        /// Projects the four drag corners onto the ground through CameraScript; their order doesn't
        /// matter, because only their min and max are used.
        /// </summary>
        private Vector3[] GetWorldCornersFromScreen(Vector2 screenStart, Vector2 screenEnd)
        {
            var camera = CameraScript.Instance;
            return new Vector2[]
            {
                new Vector2(screenStart.x, screenStart.y),
                new Vector2(screenStart.x, screenEnd.y),
                new Vector2(screenEnd.x, screenStart.y),
                new Vector2(screenEnd.x, screenEnd.y),
            }.Select(camera.GetGroundPointFromScreen).ToArray();
        }

        /// <summary>
        /// Scans the MonoBehaviours on each hit collider's GameObject and keeps those implementing
        /// T; components that are not MonoBehaviours are not considered.
        /// </summary>
        private IEnumerable<T> GetObjectsOfTypeForRay<T>(Ray ray) where T : class
        {
            var list = new List<T>();

            foreach (var collider in GetCollidersForRay(ray))
            {
                foreach (var component in collider.GetComponents<MonoBehaviour>())
                {
                    if (component is T)
                    {
                        list.Add(component as T);
                    }
                }

            }

            return list;
        }

        /// <summary>
        /// RaycastAll returns every hit along the ray, with unlimited length and in no guaranteed
        /// order, not just the nearest.
        /// </summary>
        private IEnumerable<Collider> GetCollidersForRay(Ray ray)
        {
            return Physics.RaycastAll(ray).Cast<RaycastHit>().Select(hit => hit.collider); // Collider that we hit 
        }

        /// <summary>
        /// Iterates a snapshot of the keys because handlers may unregister and so remove entries;
        /// the ContainsKey check skips a key removed earlier in the same pass. KeyIds bound to the
        /// same KeyCode all fire on one press.
        /// </summary>
        private void DispatchKeyPressed(Dictionary<KeyId, HashSet<Action>> dict)
        {
            foreach (var key in new List<KeyId>(dict.Keys))
            {
                if (dict.ContainsKey(key) && Input.GetKeyDown(KeyBindingUtils.GetKeycode(key)))
                {
                    // do a copy here to allow deregistering while it is being iterated over
                    foreach (var action in new List<Action>(dict[key]))
                    {
                        action();
                    }
                }
            }
        }

        private void DispatchAnyKeyPressed(HashSet<Action<KeyId>> actions)
        {
            // keys is a deferred query, so the enum is rescanned for each handler; GetKeyDown
            // answers the same within a frame, so every handler sees the same KeyIds. Example:
            // with two handlers and two bound keys down, each handler is called twice.
            var keys = ((KeyId[])Enum.GetValues(typeof(KeyId)))
                .Where(x => Input.GetKeyDown(KeyBindingUtils.GetKeycode(x)));

            // Like DispatchKeyPressed this iterates a copy, so a handler may register or
            // unregister any-key handlers while being called.
            foreach (var action in new List<Action<KeyId>>(actions))
            {
                foreach (var key in keys)
                {
                    action(key);
                }
            }
        }
    }
}
