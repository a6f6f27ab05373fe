/*
 * Picks the prefab and rotation for a map object that joins up with its neighbors. Six shape slots
 * each hold one or more prefab names. They are filled from a prefabs config child or, without one,
 * from the placeholder name with its last character replaced by the shape index plus one. At
 * display time the connection directions choose the shape, a random prefab in that slot and a Y
 * rotation in 90-degree steps.
 */
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class MapObjectConnectedDisplay : MapObjectPrefabDisplay, IConnectedObjectDisplayDefinition, IEntityDisplayDefinition {
        private string[][] indexToPrefab;

        public MapObjectConnectedDisplay(MapObjectType type, ConfigEntity config)
            : base(type, config) {
            indexToPrefab = new string[6][];
            if (config.HasConfigEntityChild(ConfigConstants.PropertyPrefabs)) {
                var prefabConfig = config.GetChild(ConfigConstants.PropertyPrefabs);
                var location = "MapObjects/";
                indexToPrefab[(int) ConnectedTypeEnum.Straight] = GetPrefabsFromConfg(location, prefabConfig, "straight");
                indexToPrefab[(int) ConnectedTypeEnum.T] = GetPrefabsFromConfg(location, prefabConfig, "t");
                indexToPrefab[(int) ConnectedTypeEnum.L] = GetPrefabsFromConfg(location, prefabConfig, "l");
                indexToPrefab[(int) ConnectedTypeEnum.Plus] = GetPrefabsFromConfg(location, prefabConfig, "plus");
                indexToPrefab[(int) ConnectedTypeEnum.OneWay] = GetPrefabsFromConfg(location, prefabConfig, "oneway");
                indexToPrefab[(int) ConnectedTypeEnum.NoConnections] = GetPrefabsFromConfg(location, prefabConfig, "none");
            } else {
                var part = PlaceholderPrefabName;
                part = part.Remove(part.Length - 1);
                indexToPrefab[(int) ConnectedTypeEnum.Straight] = GetDefaultPrefab(part, (int) ConnectedTypeEnum.Straight + 1);
                indexToPrefab[(int) ConnectedTypeEnum.T] = GetDefaultPrefab(part, (int) ConnectedTypeEnum.T + 1);
                indexToPrefab[(int) ConnectedTypeEnum.L] = GetDefaultPrefab(part, (int) ConnectedTypeEnum.L + 1);
                indexToPrefab[(int) ConnectedTypeEnum.Plus] = GetDefaultPrefab(part, (int) ConnectedTypeEnum.Plus + 1);
                indexToPrefab[(int) ConnectedTypeEnum.OneWay] = GetDefaultPrefab(part, (int) ConnectedTypeEnum.OneWay + 1);
                indexToPrefab[(int) ConnectedTypeEnum.NoConnections] = GetDefaultPrefab(part, (int) ConnectedTypeEnum.Plus + 1);
            }
        }

        public void GetDisplayFromConnections(ConnectionDirections connections, out string prefabName, out Vector3 euler) {
            var connectionType = GetIndexForConnections(connections);
            var prefabOptions = indexToPrefab[(int) connectionType];
            // Random.Range with int arguments excludes the upper bound, so any entry in the slot
            // can be picked.
            prefabName = prefabOptions[Random.Range(0, prefabOptions.Length)];
            euler = GetRotationForConnections(connectionType, connections);
        }
        public GridPosition GetGridPosition(MapObject obj) {
            return obj.CenterPosition.ToGridPosition();
        }

        protected string[] GetPrefabsFromConfg(string prefix, ConfigEntity config, string key) {
            if (!config.HasConfigEntityChild(key)) {
                // A plain value yields a single prefab, while a child entry is parsed as a set;
                // either way each name gets the folder prefix.
                return new string[] { prefix + config.GetValue<string>(key) };
            }
            return ConfigUtils.ParseSet(config, key).Select(x => prefix + x).ToArray();
        }

        protected string[] GetDefaultPrefab(string prefix, int index) {
            return new string[] { prefix + index };
        }

        protected ConnectedTypeEnum GetIndexForConnections(ConnectionDirections connections) {
            int connectionCount = connections.ConnectionsCount;

            // The shape follows the number of set directions: 4 is plus, 3 is T, 1 is one-way, and
            // any other count besides 2 is none.
            if (connectionCount == 4) {
                return ConnectedTypeEnum.Plus;
            } else if (connectionCount == 1) {
                return ConnectedTypeEnum.OneWay;
            } else if (connectionCount == 3) {
                return ConnectedTypeEnum.T;
            } else if (connectionCount == 2) {
                // With two directions, a pair at indices 0 and 2 or at 1 and 3 counts as straight,
                // and any other pair counts as L.
                for (int index = 0; index <= 1; index++) {
                    if (connections[index] && connections[index + 2]) {
                        return ConnectedTypeEnum.Straight;
                    }
                }
                return ConnectedTypeEnum.L;
            }
            return ConnectedTypeEnum.NoConnections;
        }

        protected Vector3 GetRotationForConnections(ConnectedTypeEnum connectionType, ConnectionDirections connections) {
            if (connectionType == ConnectedTypeEnum.Straight) {
                // Straight pieces stay unrotated when Up is connected and are turned 90 degrees
                // otherwise.
                return new Vector3(0f, connections[MapSearcher.Up] ? 0 : 90, 0f);
            } else if (connectionType == ConnectedTypeEnum.OneWay) {
                for (int i = 0; i < 4; i++) {
                    if (connections[i]) {
                        // A one-way piece turns 90 degrees per index of its single direction; for
                        // example, index 2 gives 180.
                        return new Vector3(0f, i * 90, 0f);
                    }
                }
            } else if (connectionType == ConnectedTypeEnum.T) {
                for (int i = 0; i < 4; i++) {
                    if (!connections[i]) {
                        // A T piece turns toward the side opposite its missing direction; for
                        // example, missing index 1 gives (1 + 2) % 4 = 3, so 270 degrees.
                        return new Vector3(0f, ((i + 2) % 4) * 90, 0f);
                    }
                }
            } else if (connectionType == ConnectedTypeEnum.L) {
                // The 0 and 3 pair is set to 270 explicitly; every other L pair turns by its
                // lowest index, so 1 and 2 give 90.
                if (connections[0] && connections[3]) {
                    return new Vector3(0f, 270f, 0f);
                }
                for (int i = 0; i < 4; i++) {
                    if (connections[i]) {
                        return new Vector3(0f, i * 90, 0f);
                    }
                }
            }
            return Vector3.zero;
        }
    }
}
