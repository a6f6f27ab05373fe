/*
 * Builds wall segments for connected-prefab displays. After the base class creates a segment for
 * the given connection directions, walls whose definition is a MapObjectWallDisplay get decorative
 * sheet plates toward neighbouring tiles and sometimes a pole, with random choices of prefab,
 * height and rotation; every segment then gets a thin box collider. Create makes the GameObject
 * and runs Initialize, which only defers to the base.
 */
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
   public class WallConnectedPrefabDisplayManager : ConnectedPrefabDisplayManager
   {
      #region Create

      public static WallConnectedPrefabDisplayManager Create(Transform parent, string name, MapEntityDisplayManager entityDisplayManager, IConnectionManager connectionManager)
      {
         WallConnectedPrefabDisplayManager manager = new GameObject(name).AddComponent<WallConnectedPrefabDisplayManager>();
         manager.transform.SetParent(parent);
         manager.Initialize(connectionManager, entityDisplayManager);

         return manager;
      }

      protected override void Initialize(IConnectionManager connectionManager, MapEntityDisplayManager entityDisplayManager)
      {
         base.Initialize(connectionManager, entityDisplayManager);
      }

      #endregion

      protected override GameObject CreateDisplayedObject(IConnectedDisplayInstance origDisplay, ConnectionDirections to)
      {
         GameObject obj = base.CreateDisplayedObject(origDisplay, to);

         GridPosition originPos = origDisplay.GridPosition;
         MapObjectWallDisplay display = origDisplay.DisplayDefinition as MapObjectWallDisplay;

         if ( display != null)
         {
            // Add plates leading to connecting directions

            if (display.ExtraSheetPrefabs.Length != 0)
            {
               // Directions are indexed 0 to 3, and to.IsOn tells whether the segment connects
               // that way.
               for (int dir = 0; dir < 4; dir++)
               {
                  if (to.IsOn(dir))
                  {
                     GridPosition connectorPos = Utils.GetPositionFromDirectionIndex(originPos, dir);
                     // Check compare pos just so we don't spawn double sheets when connecting both sides

                     if (connectorPos.CompareTo(originPos) > 0)
                     {
                        // Two plates are added per connection, the second facing the opposite way.
                        AddConnectionPlate(display, obj, originPos.ToWorldCenter(), connectorPos.ToWorldCenter());
                        AddConnectionPlate(display, obj, originPos.ToWorldCenter(), connectorPos.ToWorldCenter(), true);
                     }
                  }
               }
            }

            // Poles
            // Spawn if single connection or single turn

            bool isCorner = to.ConnectionsCount == 2 && !(to.IsOn(0) == to.IsOn(2));
            // A pole is always placed at a dead end or a corner, and
            // otherwise on about one tile in three.
            if (display.PolePrefabs.Length != 0)
            {
               if (to.ConnectionsCount == 1 || isCorner || Random.Range(0, 3) == 0)
               {
                  // Poles lean slightly except at corners and four-way junctions.
                  bool lean = !isCorner && to.ConnectionsCount != 4;
                  // Three connections turn the pole 90 degrees; a corner turns it 135 only
                  // when the display asks for rotated corners; everything else keeps 0.
                  float pivotRotation = to.ConnectionsCount == 3 ? 90 : ( isCorner && display.PoleRotateCorners ) ? 135 : 0; 
                  // A dead end moves the pole 0.5 along local z, toward the tile edge.
                  bool moveToEdge = to.ConnectionsCount == 1;
                  AddPole(display, obj, pivotRotation, lean, moveToEdge);
               }
            }


         }
         
         // Every segment gets this collider, even without a wall definition: a 1 by 1 footprint
         // 0.1 high, centred on the object.
         var collider = obj.AddComponent<BoxCollider>();
         collider.size = new Vector3(1, 0.1f, 1);
         collider.center = Vector3.zero;

         return obj;
      }

      protected void AddConnectionPlate(MapObjectWallDisplay display, GameObject obj, WorldPosition fromPos,
         WorldPosition toPos, bool oppositeSide = false)
      {
         // Half the vector between the two tile centres, so the plate sits midway; neighbouring
         // centres one unit apart give an offset of 0.5.
         WorldPosition connectorDir = (toPos - fromPos) * 0.5f;
         GameObject prefab = display.ExtraSheetPrefabs[Random.Range(0, display.ExtraSheetPrefabs.Length)];
         GameObject sheet = Instantiate(prefab, obj.transform);
         sheet.transform.localScale = prefab.transform.localScale;
         sheet.transform.position = obj.transform.position + connectorDir.ToVector3(Random.Range(display.ExtraSheetHeightRange.x, display.ExtraSheetHeightRange.y));
         // localEulerAngles is overwritten on the next line, so forward only supplies the y
         // rotation; x comes from a random ExtrasRotation entry and z is set to 0.
         sheet.transform.forward = connectorDir.ToVector3(0) * (oppositeSide ? -1 : 1);
         sheet.transform.localEulerAngles = new Vector3(display.ExtrasRotation[Random.Range(0, display.ExtrasRotation.Length)].GetRandomFloat(null), sheet.transform.localEulerAngles.y, 0);
      }

      protected void AddPole(MapObjectWallDisplay display, GameObject obj, float yRotation, bool randomLean, bool moveToEdge)
      {
         // Pole names are resolved to prefabs under Prefabs/MapObjects/Walls on each call.
         var prefabs = display.PolePrefabs.Select(x => ResourceLoader<GameObject>.GetResource("Prefabs/MapObjects/Walls", x, false)).ToArray();

         GameObject prefab = prefabs[Random.Range(0, prefabs.Length)];

         GameObject pole = Instantiate(prefab, obj.transform);

         pole.transform.localScale = prefab.transform.localScale;
         // Poles sink a random 0 to 0.2, plus a further 0.1 when leaning.
         pole.transform.localPosition = new Vector3(0, Random.Range(-0.2f, 0) - ( randomLean ? 0.1f : 0), moveToEdge ? -0.5f : 0);
         // Integer Random.Range(0, 2) yields 0 or 1, so the pole is flipped 180 degrees half the
         // time; a lean tilts it up to 4 degrees either way on x.
         pole.transform.localEulerAngles = new Vector3(randomLean ? Random.Range(-4f, 4f) : 0, yRotation + Random.Range(0, 2) * 180);
      }
   }
}
