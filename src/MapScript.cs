/*
 * Builds and drives the visible game map. CreateMap makes the root GameObject; Initialize then
 * stores the map and systems, builds the terrain and creates the display managers under this
 * transform, wiring several to each other: the attack display uses the entity script manager, and
 * road signs, city edges and input/output slots use the prefab display manager owned by
 * MapEntityDisplayManager. Simulate ticks the managers that animate each frame, ReDisplayObject
 * refreshes each display that may show a given map object, and terrain changes on the map rebuild
 * the terrain unless the static dontRefreshTerrains flag is set.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
   public class MapScript : MonoBehaviour
   {
      /// <summary>
      /// While true, TerrainsChanged returns early and terrain edits on the map do not rebuild the
      /// terrain.
      /// </summary>
      public static bool dontRefreshTerrains;
      public static MapScript DisplayedMapInstance { get; set; }

      public Transform BulletsParent { get { return bulletsParent; } }
      public MapEntityScriptManager EntityScriptManager { get; private set; }
      public MapEntityDisplayManager MapEntityDisplayManager { get; protected set; }

      public RoadDirectionsDisplayManager RoadDirectionsDisplay { get; private set; }

      public CityEdgesDisplayManager CityEdgesDisplayManager { get; private set; }
      public CityEdgesDistributionManager CityEdgesDistributionManager { get; private set; }
      public TeslaElectricityDisplayManager TeslaDisplay { get; private set; }
      /// <summary>
      /// Reads through MapEntityDisplayManager, so it is usable only after Initialize has created
      /// that manager.
      /// </summary>
      public PrefabDisplayManager PrefabDisplayManager { get { return MapEntityDisplayManager.PrefabDisplayManager; } }
      public InputOutputDisplayManager InputOutputDisplayManager { get; protected set; }
      public TakeOffDisplayManager FlightDisplay { get; private set; }
      public LandingDisplayManager LandingDisplay { get; private set; }
      public AttackDisplayManager AttackDisplayManager { get { return attackDisplayManager; } }
      public RangeDisplayManager RangeDisplayManager { get; protected set; }
      public HitSignDisplayManager HitSignDisplayManager { get; protected set; }
      public LootDisplayManager LootDisplayManager { get; protected set; }
      public ManagementModeDisplayManager StrategicModeDisplayManager { get; protected set; }

      public MapInstance Map { get { return map; } }

      private MapInstance map;

      private Transform terrainsParent;
      private Transform objectsParent;
      private Transform bulletsParent;
      private Transform minimapCam;
      public UnitDisplayManager unitDisplay;
      private AttackDisplayManager attackDisplayManager;
      private SystemsManager systemsManager;
      private PubsubManager pubsub;

      #region MonoBehaviour

      private void OnDestroy()
      {
         // Unhooks the terrain callback so the map instance stops calling into this destroyed
         // component.
         if ( map != null)
         {
            map.onTerrainsChanged -= TerrainsChanged;
         }
      }

      #endregion

      public static MapScript CreateMap()
      {
         MapScript map = new GameObject("Game Map").AddComponent<MapScript>();
         map.transform.position = Vector3.zero;
         map.transform.localScale = Vector3.one;

         return map;
      }

      public void Initialize(MapInstance map, SystemsManager systemsManager)
      {
         this.map = map;
         pubsub = systemsManager.PubsubManager;
         this.systemsManager = systemsManager;

         // The root sits at the world position of grid origin (0, 0).
         transform.position = new WorldPosition(0, 0).ToVector3();
         CreateTerrains();

         FlightDisplay = TakeOffDisplayManager.Create(transform, map, this);
         LandingDisplay = LandingDisplayManager.Create(transform, map, this);
         EntityScriptManager = MapEntityScriptManager.Create(transform, map);
         unitDisplay = UnitDisplayManager.Create(transform, map, pubsub, systemsManager.CameraScript.VisionRenderTexture);
         // Needs EntityScriptManager, which is why that manager is created on the line above.
         attackDisplayManager = AttackDisplayManager.Create(transform, EntityScriptManager, map.AttackSystem);

         map.onTerrainsChanged += TerrainsChanged;

         // The bullets parent is created only when none exists yet, so a repeated Initialize keeps
         // the existing one.
         if (bulletsParent == null)
         {
            bulletsParent = new GameObject("Bullets").transform;
            bulletsParent.SetParent(transform);
            bulletsParent.localPosition = Vector3.zero;
            bulletsParent.localScale = Vector3.one;
            bulletsParent.localEulerAngles = Vector3.zero;
         }

         Transform transportAndPowerParent = new GameObject("TeslaEffects").transform;
         transportAndPowerParent.SetParent(transform);
         // The chained assignment zeroes both local position and local rotation.
         transportAndPowerParent.localPosition = transportAndPowerParent.localEulerAngles = Vector3.zero;
         transportAndPowerParent.localScale = Vector3.one;

         TeslaDisplay = TeslaElectricityDisplayManager.Create(transportAndPowerParent, map, this.map.PowerSystem);

         Transform roadSignsParent = new GameObject("RoadMarkers").transform;
         roadSignsParent.SetParent(transform);
         roadSignsParent.localPosition = roadSignsParent.localEulerAngles = Vector3.zero;
         roadSignsParent.localScale = Vector3.one;


         // Must exist before the lines below, which pass its PrefabDisplayManager directly or
         // through the PrefabDisplayManager property.
         MapEntityDisplayManager = MapEntityDisplayManager.Create(transform, map, this);
         CityEdgesDistributionManager = CityEdgesDistributionManager.Create(transform, map, map.CityAreaManager);
         CityEdgesDisplayManager = CityEdgesDisplayManager.Create(transform, map, this.MapEntityDisplayManager.PrefabDisplayManager);
         LootDisplayManager = RalsaNo.LootDisplayManager.Create(transform, map);

         RoadDirectionsDisplay = RoadDirectionsDisplayManager.Create(roadSignsParent, map, PrefabDisplayManager);
         InputOutputDisplayManager = RalsaNo.InputOutputDisplayManager.Create(transform, map, PrefabDisplayManager);

         RangeDisplayManager = new RangeDisplayManager(transform);
         HitSignDisplayManager = new HitSignDisplayManager(map, this);
         StrategicModeDisplayManager = new ManagementModeDisplayManager(map, this);
      }

      public void CreateTerrains()
      {
         // The previous terrain root is destroyed first, so repeated calls replace the terrain
         // instead of stacking copies.
         if (terrainsParent != null)
         {
            Destroy(terrainsParent.gameObject);
         }

         terrainsParent = new GameObject("Terrains").transform;
         terrainsParent.SetParent(transform);

         // Two terrains are built, a normal one and then one with the static
         // creatingMinimapTexture flag set; the flag is cleared again right after the second
         // build.
         TerrainCreatorTwoTextureBlend.Create(map).CreateTerrains().transform.SetParent(terrainsParent);
         TerrainCreatorTwoTextureBlend.creatingMinimapTexture = true;
         TerrainCreatorTwoTextureBlend.Create(map).CreateTerrains().transform.SetParent(terrainsParent);
         TerrainCreatorTwoTextureBlend.creatingMinimapTexture = false;
      }

      public void Simulate(float deltaTime, float unscaledTime)
      {
         // Only these five managers are advanced here; the other displays receive no per-frame
         // tick from this method.
         RoadDirectionsDisplay.Simulate(deltaTime, unscaledTime);
         unitDisplay.Simulate(deltaTime, unscaledTime);
         MapEntityDisplayManager.Simulate(deltaTime, unscaledTime);
         HitSignDisplayManager.Simulate(deltaTime, unscaledTime);
         LootDisplayManager.Simulate(deltaTime, unscaledTime);
      }

      public void ReDisplayObject(MapObject obj)
      {

         // The generic entity display is refreshed for every object; the road, power and slot
         // displays below only for objects that have the matching component or slots.
         MapEntityDisplayManager.ReDisplayEntity(obj);

         MapObjectComponentTransport roadComp = obj.GetComponentOfType<MapObjectComponentTransport>();
         if (roadComp != null)
         {
            RoadDirectionsDisplay.ReDisplay(roadComp);
         }

         MapObjectComponentPowerDist distComp = obj.GetComponentOfType<MapObjectComponentPowerDist>();
         if ( distComp != null)
         {
            TeslaDisplay.ReDisplay(distComp);
         }

         foreach (InputOutputSlot slot in map.TransportSystem.InputOutputManager.GetObjSlots(obj))
         {
            InputOutputDisplayManager.ReDisplay(slot);
         }
      }

      private void TerrainsChanged( 
          IEnumerable<GridPosition> changedTiles)
      {
         // The changed tiles are not examined; any change rebuilds the whole terrain.
         if (dontRefreshTerrains)
         {
            return;
         }
         CreateTerrains();
      }

      private void CreateMinimap(Transform parent)
      {
      }
   }
}
