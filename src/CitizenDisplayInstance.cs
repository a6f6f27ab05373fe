/*
 * Moves a citizen along a grid path one waypoint at a time. The constructor places it at the
 * centre of the first tile and then drops that tile, so the second tile becomes the first target.
 * Each Simulate call steps toward the target, raises onPositionChanged and, on arrival, takes the
 * next waypoint. Simulate returns false once no target remains.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
   public class CitizenDisplayInstance : IDisplayedEntity, IPositionChangeAndProvider, IPositionChangeDispatcher
   {
      #region Properties

      public IEntityDisplayDefinition Display { get; protected set; }
      public HashSet<string> Tags { get; protected set; }
      public WorldPosition CenterPosition { get; protected set; }
      public Vector3 EulerAngles { get; protected set; }
      public WorldPosition NextPos { get; protected set; }
      public string GameObjectName { get { return "Citizen"; } }
      public float Speed { get; protected set; }
      public Vector3 PrefabPosition
      {
         get
         {
            // Movement runs at height 0, and the floor height of the tile under the citizen is
            // applied only here, when the prefab is placed.
            return CenterPosition.ToVector3(SystemsManager.Instance.MapManager.DisplayedMap.FloorHeightManager.GetHeight(CenterPosition.ToGridPosition()));
         }
      }

      public List<GridPosition> Path { get; protected set; }

      #endregion

      public event Action onPositionChanged;


      public CitizenDisplayInstance(List<GridPosition> path, CitizenDisplayDef displayDef, float speed)
      {
         Display = displayDef;
         Speed = speed;
         Tags = new HashSet<string>();
         // path needs at least one tile; the list is kept and shortened in place, not copied.
         CenterPosition = path[0].ToWorldCenter();
         Path = path;

         AdvancePath();
      }

      public bool Simulate(float deltaTime, float unscaledTime)
      {
         if (NextPos == null)
         {
            return false;
         }

         // The step is capped at deltaTime * Speed, so it never overshoots; with speed 2 and delta
         // 0.1 it moves at most 0.2.
         Vector3 nextPos = Vector3.MoveTowards(CenterPosition.ToVector3(0), NextPos.ToVector3(0), deltaTime * Speed);
         CenterPosition = WorldPosition.FromVector3(nextPos);

         onPositionChanged?.Invoke();

         if (MapUtils.ExactPositionsEqual(CenterPosition, NextPos))
         {
            AdvancePath();
         }

         return NextPos != null;
      }

      protected void AdvancePath()
      {
         Path.RemoveAt(0);
         if (Path.Count == 0)
         {
            NextPos = null;
            return;
         }

         // The waypoint is a random point within 0.15 of the tile, and facing is recomputed toward
         // it.
         NextPos = Path[0].ToWorldRandom(0.15f);
         EulerAngles = MapUtils.GetEulerBetweenPositions(CenterPosition, NextPos);
      }
   }
}
