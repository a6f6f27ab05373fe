/*
 * Draws one electricity ray for each giver-to-receiver link between power distributors and keeps
 * the rays in step with the power system. Create builds a host object that is its own ray parent,
 * and Initialize subscribes to connection added and removed events. It then replays the links that
 * already exist. Rays are stored by giver and then by receiver. ReDisplay moves the rays that
 * touch one distributor, and DisableDisplay and ResumeDisplay hide the whole set and rebuild its
 * positions.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class TeslaElectricityDisplayManager : MonoBehaviour
    {
        /// <summary>
        /// Maps giver to receiver to ray. A giver key is kept only while it has at least one ray.
        /// </summary>
        protected Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, TeslaElectricityScript>> rayObjects =
            new Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, TeslaElectricityScript>>();

        private Transform teslasParent;
        private PowerSystem powerSystem;
        private MapInstance map;

        void OnDestroy()
        {
            if (powerSystem != null)
            {
                powerSystem.onDistributorConnectionAdded -= ConnectionAdded;
                powerSystem.onDistributorConnectionRemoved -= ConnectionRemoved;
            }
        }

        public static TeslaElectricityDisplayManager Create(Transform parent, MapInstance map, PowerSystem powerSystem)
        {
            var go = new GameObject("TeslaDisplayManager");
            var script = go.AddComponent<TeslaElectricityDisplayManager>();
            script.transform.SetParent(parent);
            script.Initialize(script.transform, map, powerSystem);
            return script;
        }

        public void Initialize(Transform teslasParent, MapInstance map, PowerSystem powerSystem)
        {
            this.teslasParent = teslasParent;
            this.powerSystem = powerSystem;
            this.map = map;
            powerSystem.onDistributorConnectionAdded += ConnectionAdded;
            powerSystem.onDistributorConnectionRemoved += ConnectionRemoved;

            // Works on a list copy of PowerFlow, so the existing links are replayed from a fixed
            // snapshot.
            var currConns = new List<KeyValuePair<MapObjectComponentPowerDist, MapObjectComponentPowerDist>>(powerSystem.PowerFlow);
            foreach (var conn in currConns)
                ConnectionAdded(conn.Key, conn.Value);
        }

        public void ReDisplay(MapObjectComponentPowerDist powerDist)
        {
            foreach (var outer in rayObjects)
            {
                // A ray is updated when the distributor is either its giver or its receiver.
                bool giverIsPowerDist = outer.Key == powerDist;
                foreach (var inner in outer.Value)
                {
                    if (giverIsPowerDist || inner.Key == powerDist)
                    {
                        inner.Value.UpdatePositions(GetElectricPositionVector(outer.Key), GetElectricPositionVector(inner.Key));
                    }
                }
            }
        }

        public void DisableDisplay()
        {
            teslasParent.gameObject.SetActive(false);
        }

        public void ResumeDisplay()
        {
            // Already visible means nothing to do. After DisableDisplay, every ray is
            // reinitialised at its current end points.
            if (teslasParent.gameObject.activeSelf)
                return;

            teslasParent.gameObject.SetActive(true);
            foreach (var outer in rayObjects)
            {
                foreach (var inner in outer.Value)
                {
                    inner.Value.ReInitialize(GetElectricPositionVector(outer.Key), GetElectricPositionVector(inner.Key));
                }
            }
        }

        private void ConnectionAdded(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver)
        {
            // A link that already has a ray is logged and ignored, so each pair keeps exactly one
            // ray.
            if (rayObjects.ContainsKey(giver) && rayObjects[giver].ContainsKey(receiver))
            {
                Debug.LogException(new Infrastructure.LoggedException("Trying to add ray that already exist between {0} and {1}", giver.MapEntity.DebugName, receiver.MapEntity.DebugName));
                return;
            }

            rayObjects.GetOrAddFunc(giver, () => new Dictionary<MapObjectComponentPowerDist, TeslaElectricityScript>())[receiver] = CreateConnectionObj(giver, receiver);
        }

        private void ConnectionRemoved(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver)
        {
            // Removing a link with no ray is logged and ignored.
            if (!rayObjects.ContainsKey(giver) || !rayObjects[giver].ContainsKey(receiver))
            {
                Debug.LogException(new Infrastructure.LoggedException("Trying to remove ray that doesn't exist between {0} and {1}", giver.MapEntity.DebugName, receiver.MapEntity.DebugName));
                return;
            }

            UnityEngine.Object.Destroy(rayObjects[giver][receiver].gameObject);
            rayObjects[giver].Remove(receiver);
            // Drops the empty inner dictionary to keep the rule that every giver key has at least
            // one ray.
            if (rayObjects[giver].Count == 0)
                rayObjects.Remove(giver);
        }

        private TeslaElectricityScript CreateConnectionObj(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver)
        {
            return TeslaElectricityScript.CreateRay(GetElectricPositionVector(giver), GetElectricPositionVector(receiver), teslasParent);
        }

        private Vector3 GetElectricPositionVector(MapObjectComponentPowerDist dist)
        {
            var mapObject = dist.MapObject;
            var rot = Quaternion.Euler(Infrastructure.MapUtils.RotationToEuler(mapObject.Rotation));
            // The object's center is lifted to the floor height of its grid cell, then the
            // electric offset is rotated by the object's rotation. If RotationToEuler gives (0,
            // 90, 0), an offset of (1, 0, 0) becomes about (0, 0, -1).
            return mapObject.CenterPosition.ToVector3(map.FloorHeightManager.GetHeight(mapObject.CenterPosition.ToGridPosition())) + rot * dist.ElectricPosition;
        }
    }
}
