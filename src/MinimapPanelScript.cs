/*
 * Shows the city map as a rotating minimap image, turns clicks and drags on it into world
 * positions, and places icon transforms over it. Initialize must run before use. It stores the
 * main camera and pubsub and subscribes to map changes. CityMapSet, run then and on each
 * cityMapSet event, centres the orthographic minimap camera on the map and crops and insets the
 * image to the map's aspect ratio. Each LateUpdate turns the image to follow the main camera's
 * heading, then has the icon manager reposition icons through WorldToMinimapPointNormalized, which
 * reads that rotation.
 */
using Infrastructure;
using Priority_Queue;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
    public class MinimapPanelScript : MonoBehaviour, IPointerDownHandler, IDragHandler
    {
        /// <summary>
        /// Assigned only at the end of Initialize, so it stays null between Awake and Initialize.
        /// </summary>
        public static MinimapPanelScript Instance { get; protected set; } = null;
        public MinimapIconManager IconManager { get; private set; }

        [SerializeField] private RectTransform minimapContainer = null;
        [SerializeField] private RawImage minimapImage = null;
        [SerializeField] private Camera minimapCamera = null;

        private RectTransform minimapImageRectTransform;
        private MapInstance map;
        private PubsubManager pubsub;
        private CameraScript mainCamera;

        private void Awake()
        {
            // Replaces whatever camera the inspector assigned with the one tagged MinimapCam.
            minimapCamera = GameObject.FindGameObjectWithTag("MinimapCam").GetComponent<Camera>();
            IconManager = new MinimapIconManager(this);
        }

        private void OnDestroy()
        {
            // Skipped when Initialize never ran, since the subscription is made there.
            if (pubsub != null)
                pubsub.cityMapSet -= CityMapSet;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            WorldPosition clickPos = GetClickedWorldPosition(eventData);
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                mainCamera.PositionCamera(clickPos);
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                // Right clicks are passed on as a world position instead of moving the camera.
                SystemsManager.Instance.InputManager.HandleMinimapMouseClick(MouseId.Right, clickPos);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                WorldPosition clickPos = GetClickedWorldPosition(eventData);
                mainCamera.PositionCamera(clickPos);
            }
        }

        public void LateUpdate()
        {
            // Nothing happens until Initialize supplies the camera.
            if (mainCamera == null)
                return;

            Vector3 forward = mainCamera.transform.forward;
            // Drops the vertical part so only the horizontal heading counts.
            forward.y = 0;

            if (!SettingsWindowScript.IsDynamicMinimap) forward = Vector3.forward;

            // Example: a camera looking along +x gives a signed angle of 90 around up, so the
            // image turns 90 degrees about its z axis. With the dynamic setting off the angle is
            // always 0.
            float rotation = Vector3.SignedAngle(Vector3.forward, forward, Vector3.up);

            minimapImageRectTransform.localEulerAngles = new Vector3(0, 0, rotation);
            minimapImageRectTransform.gameObject.SetActive(true);

            // Runs after the rotation is set because icon positions read the image's current z
            // angle.
            IconManager.UpdateAll();
        }

        public void Initialize(MapManager mapManager, PubsubManager pubsub, CameraScript mainCamera)
        {
            this.mainCamera = mainCamera;
            this.pubsub = pubsub;
            minimapImageRectTransform = minimapImage.GetComponent<RectTransform>();

            // Applies an already loaded map at once; later maps arrive through the subscription.
            if (mapManager?.CityMap != null)
                CityMapSet(mapManager.CityMap);
            pubsub.cityMapSet += CityMapSet;
            Instance = this;
        }

        public void CityMapSet(MapInstance map)
        {
            this.map = map;

            // Moves the camera to the map's top-right corner at its current height, then subtracts
            // half of that corner so it sits over the map centre.
            minimapCamera.transform.position = map.Size.ToWorldTopRight().ToVector3(minimapCamera.transform.position.y);
            minimapCamera.transform.position -= map.Size.ToWorldTopRight().ToVector3(0) / 2;
            // After centring, z equals half the corner's z value, and the orthographic size (half
            // the view height) is set to that.
            minimapCamera.orthographicSize = minimapCamera.transform.position.z;
            ResizeMinimap();
        }

        public void InternalAddObjectToMinimap(RectTransform objToAdd, WorldPosition worldPosition, float minDistanceFromCorner = 0.05f)
        {
            Vector2 mapPos = WorldToMinimapPointNormalized(worldPosition);
            // Keeps icons at least minDistanceFromCorner from each edge in normalized space, 0.05
            // to 0.95 by default, so objects beyond the map stick to the border.
            mapPos = new Vector2(Mathf.Clamp(mapPos.x, minDistanceFromCorner, 1f - minDistanceFromCorner),
                Mathf.Clamp(mapPos.y, minDistanceFromCorner, 1f - minDistanceFromCorner));
            Vector3 scale = objToAdd.localScale;
            objToAdd.SetParent(minimapContainer);
            // SetParent keeps world scale by default, which changes localScale. Restoring it keeps
            // the icon's own scale.
            objToAdd.localScale = scale;
            // Both anchors at one normalized point pin the icon to that spot of the container
            // whatever its size.
            objToAdd.anchorMin = objToAdd.anchorMax = mapPos;
            objToAdd.anchoredPosition = Vector3.zero;
            objToAdd.gameObject.SetActive(false);
            objToAdd.gameObject.SetActive(true);
        }

        protected WorldPosition GetClickedWorldPosition(PointerEventData eventData)
        {
            // The local point is in the image's own rotated frame, so no rotation has to be
            // undone, unlike in WorldToMinimapPointNormalized.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(minimapImageRectTransform, eventData.position, eventData.pressEventCamera, out Vector2 localPos);
            // Adding 0.5 maps a centre-pivoted rect's -w/2..w/2 to 0..1. For example, width 200
            // and local x 50 give 0.75, and a map 100 units wide then gives world x 75.
            Vector2 normPos = new Vector2(localPos.x / minimapImageRectTransform.rect.width + 0.5f, localPos.y / minimapImageRectTransform.rect.height + 0.5f);

            WorldPosition mapSize = map.Size.ToWorldTopRight();
            return new WorldPosition(normPos.x * mapSize.x, normPos.y * mapSize.y);
        }

        private void ResizeMinimap()
        {
            float imageAspectRatio = (float)minimapImage.mainTexture.width / minimapImage.mainTexture.height;
            float mapAspectRatio = (float)map.Size.x / map.Size.y;

            // Crops the texture horizontally: cut is the share of texture width that matches the
            // map's aspect ratio, and the offset centres it. A 2:1 texture and a square map give
            // cut 0.5 and offset 0.25, so u spans 0.25 to 0.75.
            float cutAscpectRatio = mapAspectRatio / imageAspectRatio;
            float uvRectOffsetInX = (1 - cutAscpectRatio) / 2;
            minimapImage.uvRect = new Rect(uvRectOffsetInX, 0, cutAscpectRatio, 1);

            float parentWidth = minimapContainer.rect.width;

            // Wide or square maps are inset top and bottom, tall maps left and right. With
            // stretched anchors, a container 200 wide and an aspect of 2 take 50 units off each
            // side.
            if (map.Size.x >= map.Size.y)
            {
                minimapImageRectTransform.offsetMin = new Vector2(0, (parentWidth - parentWidth / mapAspectRatio) / 2);
                minimapImageRectTransform.offsetMax = new Vector2(0, (parentWidth / mapAspectRatio - parentWidth) / 2);
            }
            else
            {
                minimapImageRectTransform.offsetMin = new Vector2((parentWidth - parentWidth * mapAspectRatio) / 2, 0);
                minimapImageRectTransform.offsetMax = new Vector2((parentWidth * mapAspectRatio - parentWidth) / 2, 0);
            }
        }

        public Vector2 WorldToMinimapPointNormalized(WorldPosition worldPos)
        {
            WorldPosition mapSize = map.Size.ToWorldTopRight();
            Vector2 normalizedPos = new Vector2(worldPos.x / mapSize.x, worldPos.y / mapSize.y);
            // Re-centres x and z to -1..1 so the rotation below turns about the map centre. The
            // map centre always lands at 0.5, 0.5.
            Vector3 centeredPos = (new Vector3(normalizedPos.x - 0.5f, 0, normalizedPos.y - 0.5f)) * 2f;

            // Applies the negative of the image's z angle around y to follow the rotation
            // LateUpdate gave the image, since icons sit in the unrotated container.
            Vector3 adjustedPos = Quaternion.Euler(0, -minimapImageRectTransform.localEulerAngles.z, 0) * centeredPos;
            return new Vector2(adjustedPos.x / 2f + 0.5f, adjustedPos.z / 2f + 0.5f);
        }
    }
}
