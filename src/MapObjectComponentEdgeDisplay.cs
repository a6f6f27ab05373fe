/*
 * Picks and places the prefab for one city-edge piece. The state's connection directions decide a
 * shape index (all sides, one side, T, L, two opposites or diagonals only) and a Y rotation in
 * 90-degree steps. The prefab name comes from the shape, the size and a variant number that is
 * picked at random once and kept in the state. The constructor also offsets the prefab along its
 * rotated right axis so that pieces longer than one cell sit centered.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
  public class MapObjectComponentEdgeDisplay : MapObjectComponent
  {
    public string PrefabName { get; protected set; }
    public Vector3 PrefabPosition { get; protected set; }
    public Vector3 EulerAngles { get; protected set; }

    public WorldPosition CenterPosition => MapEntity.CenterPosition;
    public string Name => "Edge " + (string) CenterPosition + " " + State.prefabSize + " | ";
    public float VisionRange => 0f;
    public bool IsFloor => false;
    public bool IsOnFloor => false;
    public ConnectionDirections Directions => State.directions;
    public int ShapeIndex => State.shapeIndex;
    public int PrefabSize => State.prefabSize;
    public event Action onPositionChanged;
    private MapObjectComponentEdgeDisplayState State => (MapObjectComponentEdgeDisplayState) state;
    public HashSet<string> Tags => null;



    public MapObjectComponentEdgeDisplay(MapObjectComponentEdgeDisplayState state, MapObject obj) : base(state, obj)
    {
      // The rotation is computed first, because the position offset below depends on it.
      EulerAngles = GetRotationForConnections(State.shapeIndex, Directions);
      PrefabName = GetPrefabName();
      // Half of the extra length beyond one cell. For example, size 3 gives 1.0, and at 90 degrees
      // the right axis turns to (0,0,-1), so PrefabPosition is (0,0,-1).
      float length = (State.prefabSize - 1) * 0.5f;
      Vector3 adjustedV3 = Quaternion.Euler(EulerAngles) * Vector3.right;
      PrefabPosition = adjustedV3 * length;
    }

    protected void DispatchPositionChanged()
    {
      onPositionChanged?.Invoke();
    }

    /// <summary>
    /// diagonals has the direct directions removed and connections has the diagonal ones removed,
    /// so numConnections counts direct neighbours only. Diagonal bits matter only when there are no
    /// direct neighbours.
    /// </summary>
    public static int GetIndexForConnections(ConnectionDirections connections)
    {
      var diagonals = connections;
      diagonals.Remove(MapSearcher.directDirections);
      connections.Remove(MapSearcher.diagonalDirections);
      int numConnections = connections.ConnectionsCount;

      if (numConnections == 4)
        return ConnectionDirections.ShapeIndexAllSides;
      if (numConnections == 1)
        return ConnectionDirections.ShapeIndexOneSide;
      if (numConnections == 3)
        return ConnectionDirections.ShapeIndexT;
      if (numConnections == 2)
      {
        // Indices i and i+2 are opposite sides, so 0 with 2 or 1 with 3 is a straight piece; any
        // other pair is an L.
        for (int i = 0; i <= 1; i++)
        {
          if (connections[i] && connections[i + 2])
          {
            return ConnectionDirections.ShapeIndexTwoOpposites;
          }
        }

        return ConnectionDirections.ShapeIndexL;
      }

      if (diagonals.ConnectionsCount > 0)
      {
        return ConnectionDirections.ShapeIndexDiagonals;
      }

      // With no connections at all, the error is logged and the all-sides shape is used as a
      // fallback.
      Debug.LogException(new LoggedException("0 connections trying to display"));
      return ConnectionDirections.ShapeIndexAllSides;
    }

    /// <summary>
    /// Each shape's base orientation is turned by its first matching side times 90 degrees. The T
    /// shape is instead rotated away from its one missing side: missing index 1 gives (1+2)%4*90 =
    /// 270. Shapes with no case here, or with no matching side, get zero rotation.
    /// </summary>
    protected Vector3 GetRotationForConnections(int prefabIndex, ConnectionDirections connections)
    {
      if (prefabIndex == ConnectionDirections.ShapeIndexTwoOpposites)
      {
        return new Vector3(0, connections[MapSearcher.Up] ? 0 : 90, 0);
      }

      if (prefabIndex == ConnectionDirections.ShapeIndexOneSide)
      {
        for (int i = 0; i < 4; i++)
        {
          if (connections[i])
          {
            return new Vector3(0, i * 90, 0);
          }
        }
      }

      if (prefabIndex == ConnectionDirections.ShapeIndexT)
      {
        for (int i = 0; i < 4; i++)
        {
          if (!connections[i])
          {
            return new Vector3(0, (i + 2) % 4 * 90, 0);
          }
        }
      }

      if (prefabIndex == ConnectionDirections.ShapeIndexL)
      {
        // Up and Left together is a wrap-around pair that the first-index loop would set to the
        // wrong angle, so it is fixed at 270.
        if (connections[MapSearcher.Up] && connections[MapSearcher.Left])
        {
          return new Vector3(0, 270, 0);
        }

        for (int i = 0; i < 4; i++)
        {
          if (connections[i])
          {
            return new Vector3(0, i * 90, 0);
          }
        }
      }

      return Vector3.zero;
    }

    protected string GetPrefabName()
    {
      // Size 1 drops the size part. Shape 2 at size 1 gives "CityEdges/CityEdgeShape2Prefab", and
      // at size 3 gives "CityEdges/CityEdgeShape2Size3Prefab".
      var shape = "Shape" + (State.prefabSize == 1
                    ? State.shapeIndex.ToString()
                    : State.shapeIndex + "Size" + State.prefabSize);
      var prefabName = string.Format("CityEdges/CityEdge{0}Prefab", shape);
      // Zero means no variant has been picked yet. The pick is stored in the state so that the
      // same variant is used again later. Variant 1 adds no suffix.
      if (State.prefabVariantNum == 0)
      {
        State.prefabVariantNum = GetVariantNum(prefabName);
      }

      return prefabName + (State.prefabVariantNum == 1 ? "" : State.prefabVariantNum.ToString());
    }

    /// <summary>
    /// Probes for prefab suffixes 2, 3 and so on under Prefabs/MapObjects until one fails to load.
    /// It then draws from 1 up to that first missing number. For example, with suffixes 2 and 3
    /// present, the bounds are 1 and 4.
    /// </summary>
    protected byte GetVariantNum(string prefabName)
    {
      byte variants = 2;
      while (
        ResourceLoader<GameObject>.GetResource("Prefabs/MapObjects/" + prefabName + variants) !=
        null)
      {
        variants++;
      }

      return (byte) RandomGenerator.StaticInt(1, variants);
    }
  }
}
