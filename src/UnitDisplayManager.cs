/*
 * Each frame it copies the fog-of-war vision render texture into a CPU-readable texture, which is
 * used to decide unit visibility, and it ticks every unit's script. Units registered by the entity
 * display manager are checked against fog in a round-robin queue spread over frames. Selection
 * events place a marker prefab on each selected unit.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UnitDisplayManager : MonoBehaviour
    {
        private Dictionary<Unit, UnitScript> unitScripts = new Dictionary<Unit, UnitScript>();
        private GameObject[] selectedMarkers;

        private MapInstance map;
        private PubsubManager pubsub;

        public RenderTexture visionRenderTexture;

        private GameObject selectedUnitMarkerPrefab;

        public Texture2D visionTexture;

        public RenderTexture smallerRenderTex;

        private WorldPosition worldSize;


        /// <summary>
        /// Round-robin order for fog checks; each script is dequeued, checked and enqueued again.
        /// </summary>
        private Queue<UnitScript> visibilityUpdateOrder = new Queue<UnitScript>();
        /// <summary>
        /// Target time in seconds for one pass of fog checks over all units.
        /// </summary>
        private const float visibilitUpdateTime = 0.3f;

        private void OnDestroy()
        {
            if (pubsub != null)
            {
                pubsub.unitsSelected -= UnitsSelected;
            }
        }

        public static UnitDisplayManager Create(Transform parent, MapInstance map, PubsubManager pubsub, RenderTexture visionRenderTexture)
        {
            var obj = new GameObject("UnitDisplayManager");
            var comp = obj.AddComponent<UnitDisplayManager>();
            comp.transform.SetParent(parent);
            comp.Initialize(comp.transform, map, pubsub, visionRenderTexture);
            return comp;
        }

        public void Initialize(Transform parent, MapInstance map, PubsubManager pubsub, RenderTexture visionRenderTexture)
        {
            this.map = map;
            this.pubsub = pubsub;
            this.visionRenderTexture = visionRenderTexture;
            worldSize = map.Size.ToWorldTopRight();

            // Both textures use one pixel per map tile.
            visionTexture = new Texture2D(map.Size.x, map.Size.y);
            smallerRenderTex = new RenderTexture(map.Size.x, map.Size.y, 24);

            selectedUnitMarkerPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "SelectedUnitMarkerPrefab");

            pubsub.unitsSelected += UnitsSelected;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            UpdateVisionTexture();

            // Checks this frame are the units due within deltaTime at one full pass per 0.3
            // seconds, capped at count / 7 + 1. For example, 14 units at deltaTime 0.03 give
            // min(3, ceil(1.4)) = 2. With no units both terms give 0, so an empty queue is not
            // dequeued.
            var numUpdates = Mathf.Min(unitScripts.Count / 7 + 1,
                Mathf.CeilToInt(deltaTime / visibilitUpdateTime * unitScripts.Count));
            for (int i = 0; i < numUpdates; ++i)
            {
                var script = visibilityUpdateOrder.Dequeue();
                // A Unity object destroyed in the meantime compares equal to null; skipping it
                // also leaves it out of the queue.
                if(script == null)
                {
                    continue;
                }
                script.HideIfInFog();
                visibilityUpdateOrder.Enqueue(script);
            }
            foreach (var script in unitScripts.Values)
            {
                script.Simulate(deltaTime, unscaledTime);
            }
        }

        public bool IsUnitVisible(WorldPosition pos)
        {
            return FogOfWarUtils.IsVisible(visionTexture, pos, worldSize);
        }

        public void UnitAdded(Unit unit, UnitScript unitScript)
        {
            unitScripts[unit] = unitScript;
            visibilityUpdateOrder.Enqueue(unitScript);
        }

        public void UnitRemoved(Unit unit)
        {
            unitScripts.Remove(unit);
        }

        private void UpdateVisionTexture()
        {
            // Blit scales the vision render texture down to map size before it is read back into
            // visionTexture.
            Graphics.Blit(visionRenderTexture, smallerRenderTex);
            FogOfWarUtils.UpdateTextureFromRenderTexture(visionTexture, smallerRenderTex);
        }

        /// <summary>
        /// Markers from the previous selection are destroyed first, and a null array just clears
        /// them. Each selected unit must have a registered script or the dictionary lookup throws.
        /// </summary>
        private void UnitsSelected(Unit[] units)
        {
            if (selectedMarkers != null)
            {
                foreach (var marker in selectedMarkers)
                {
                    Destroy(marker);
                }
                selectedMarkers = null;
            }
            if (units == null)
            {
                return;
            }
            selectedMarkers = new GameObject[units.Length];
            for (int i = 0; i < units.Length; ++i)
            {
                var unit = units[i];
                var instance = Instantiate(selectedUnitMarkerPrefab);
                var trans = instance.transform;
                trans.localScale = selectedUnitMarkerPrefab.transform.localScale;
                // Parenting to the unit's script transform makes the marker move with the unit and
                // be destroyed with it.
                trans.SetParent(unitScripts[unit].transform);
                trans.localPosition = NumericConstants.TempSelectedUnitMarkerPosition;
                selectedMarkers[i] = instance;
            }
        }
    }
}
