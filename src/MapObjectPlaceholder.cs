/*
 * Tracks where a building about to be placed would sit. Each move rebuilds the position calculator
 * from the mouse position and rotation, then notifies listeners.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectPlaceholder : IPositionChangeDispatcher
    {
        public Vector3 EulerAngles => MapUtils.RotationToEuler(rotation);
        public string PrefabName => type.PrefabName;
        public WorldPosition CenterPosition => posCalc.center;

        public event Action onPositionChanged;

        protected MapObjectType type;
        protected GridPosition size;
        protected MapObjectPositionCalc posCalc;
        protected int rotation;
        protected bool snap;

        public MapObjectPlaceholder(MapObjectType type, WorldPosition mousePosition, int rotation, bool snap = true)
        {
            this.type = type;
            this.snap = snap;
            SetPosition(mousePosition, rotation);
        }

        public void SetPosition(WorldPosition mousePosition, int rotation)
        {
            this.rotation = rotation;
            size = type.Size;
            posCalc = new MapObjectPositionCalc(mousePosition, size, rotation, snap);
            // Odd rotations swap width and depth after the calculator is built; for example, a 2x3
            // type at rotation 1 stores size 3x2.
            if (rotation % 2 == 1) {size = new GridPosition(size.y, size.x);}

            onPositionChanged?.Invoke();
        }

        public Vector3 GetPrefabPosition(FloorHeightManager heightManager)
        {
            // Lifts the prefab 0.01 above the floor height at the center tile, then adds the
            // type's prefab offset.
            return posCalc.center.ToVector3(0.01f + heightManager.GetHeight(posCalc.center.ToGridPosition())) +
                   type.PrefabPosition;
        }
    }
}
