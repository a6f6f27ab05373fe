/*
 * Places lamppost objects on a set of chosen grid cells wherever the city area manager reports a
 * floor, and removes them where there is none. Large objects tagged "moves-light" push a covered
 * lamppost to their nearest edge and send it back when they are removed. The serialized State
 * keeps the chosen cells, the placed lights and the objects that pushed them, all as references.
 * The in-memory dictionaries are rebuilt from those references by CacheDisplayedObjects and must
 * change in step with State. Floor changes and map object add and remove events drive all later
 * updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo {
    public class CityLightsManager {
        /// <summary>
        /// When set, positions come from a fixed 7-cell lattice and a warning is logged, instead of
        /// coming from the configured distribution.
        /// </summary>
        public static bool skip = false;

        /// <summary>
        /// Saved form of the manager; every entry is keyed by the light's wanted grid cell, even
        /// when the light has been drawn elsewhere.
        /// </summary>
        [Serializable] public class State {
            public Dictionary<GridPosition, RalsaNo.State.MapEntityComponentRefState> displayedObjects = new Dictionary<GridPosition, RalsaNo.State.MapEntityComponentRefState>();
            /// <summary>
            /// Maps a wanted cell to the reference of the object that pushed that cell's light
            /// aside.
            /// </summary>
            public Dictionary<GridPosition, RalsaNo.State.MapEntityComponentRefState> objectsThatMovedMe = new Dictionary<GridPosition, RalsaNo.State.MapEntityComponentRefState>();
            /// <summary>
            /// Null means no positions have been computed yet; the constructor fills it in that
            /// case.
            /// </summary>
            public HashSet<GridPosition> gridsToDisplay;
        }

        public IEnumerable<GridPosition> OriginalDisplayPositions => state.gridsToDisplay;

        private State state;
        private MapInstance map;
        private CityAreaManager cityAreaManager;

        /// <summary>
        /// Runtime mirrors of State, kept in both directions so that lookups by cell and by object
        /// are both direct; they stay null until CacheDisplayedObjects runs.
        /// </summary>
        private Dictionary<GridPosition, MapObject> displayedObjects;
        private Dictionary<MapObject, GridPosition> lightObjToPos;
        /// <summary>
        /// Wanted cells that have no light at the moment; RemoveLight adds to it and CreateLight
        /// takes from it.
        /// </summary>
        private HashSet<GridPosition> gridsRemainingToDisplay;
        private Dictionary<GridPosition, MapObject> objectsThatMovedMe;
        private Dictionary<MapObject, GridPosition> objectToMovedLight;

        protected MapObjectType lightObjectType;

        public CityLightsManager(State state, MapInstance map, CityAreaManager areaManager) {
            this.state = state;
            this.map = map;
            this.cityAreaManager = areaManager;

            this.lightObjectType = TypesManager.Instance.GetByKey<MapObjectType>("lamppost");

            this.Register();

            // A loaded State keeps its saved positions, so the distribution runs only on a new
            // game or through ResetLights.
            if (state.gridsToDisplay == null) {
                this.CalculateWantedDisplayPositions();
            }
        }

        public void ResetLights() {
            // Copied to an array because RemoveLight removes entries from displayedObjects during
            // the loop; this needs the cache to have been built by an earlier CityAreaChanged.
            var ogPos = this.displayedObjects.ToArray();
            foreach (var pair in ogPos) {
                this.RemoveLight(pair.Key, pair.Value);
            }
            // Cleared so that the cache rebuilt below starts with no push records; the lights they
            // referred to have just been removed.
            this.state.objectsThatMovedMe.Clear();

            this.CalculateWantedDisplayPositions();

            this.CacheDisplayedObjects();
            // Creates new lights on every recomputed cell that has a floor.
            this.CityAreaChanged();
        }

        protected void Register() {
            this.cityAreaManager.onFloorsChanged += this.CityAreaChanged;
            this.map.ObjectsManager.onObjectAdded += ObjectAdded;
            this.map.ObjectsManager.onObjectRemoved += ObjectRemoved;
        }

        protected void Unregister() {
            this.cityAreaManager.onFloorsChanged -= this.CityAreaChanged;
            this.map.ObjectsManager.onObjectAdded -= ObjectAdded;
            this.map.ObjectsManager.onObjectRemoved -= ObjectRemoved;
        }

        protected void CalculateWantedDisplayPositions() {
            if (skip) {
                Debug.LogWarning("Skipping light position calc");
                // With a 20x20 map this picks x and y from {0, 7, 14}, which gives 9 positions.
                int spacing = 7;
                this.state.gridsToDisplay = new HashSet<GridPosition>();
                for (int x = 0; x < this.map.Size.x; x += spacing) {
                    for (int y = 0; y < this.map.Size.y; y += spacing) {
                        this.state.gridsToDisplay.Add(new GridPosition(x, y));
                    }
                }
                return;
            }

            // Spacing rules come from the "display.citylights.distribution" config entry.
            var distConfig = new CenterDistributionGenerator.CenterDistributionData(GameConfig.Config.GetChild("display.citylights.distribution", false));
            var dist = new CenterDistributionGenerator(this.map.Size, distConfig);

            HashSet<GridPosition> gridPoints = new HashSet<GridPosition>();
            for (int i = 0; i < this.map.Size.x; i++) {
                for (int j = 0; j < this.map.Size.y; j++) {
                    gridPoints.Add(new GridPosition(i, j));
                }
            }

            var gridsToDisplay = new HashSet<GridPosition>(gridPoints);

            // The generator gets every map cell and a separate copy of that set, with a callback
            // that does nothing; whatever set it returns becomes the wanted positions.
            this.state.gridsToDisplay = dist.Generate(gridPoints, gridsToDisplay, pos => { });
        }

        protected void CityAreaChanged() {
            // The cache is built on the first floor change and not in the constructor, so
            // ObjectAdded and ObjectRemoved ignore events until then.
            if (this.displayedObjects == null) {
                this.CacheDisplayedObjects();
            }

            // Goes over every wanted cell and not only the remaining ones, so the same pass both
            // removes and adds lights.
            foreach (var display in this.state.gridsToDisplay) {
                var currentLight = this.displayedObjects.GetOrDefault(display);
                // A cell with no floor loses its light and also any record of an object that
                // pushed that light, because nothing is left to move back.
                if (this.cityAreaManager.GetFloor(display) == null) {
                    // remove
                    if (currentLight != null) {
                        this.RemoveLight(display, currentLight);
                    }
                    var mover = this.objectsThatMovedMe.GetOrDefault(display);
                    if (mover != null) {
                        this.objectToMovedLight.Remove(mover);
                        this.objectsThatMovedMe.Remove(display);
                        this.state.objectsThatMovedMe.Remove(display);
                    }
                } else {
                    // Cells that already have a light, whether pushed or not, are left alone.
                    if (currentLight == null) {
                        // add
                        CreateLight(display);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the map object and every record of it, and puts the cell back among the
        /// remaining ones; callers that go on using the cell must create a new light.
        /// </summary>
        protected void RemoveLight(GridPosition pos, MapObject obj) {
            this.map.ObjectsManager.RemoveObject(obj);
            this.displayedObjects.Remove(pos);
            this.lightObjToPos.Remove(obj);
            this.state.displayedObjects.Remove(pos);
            this.gridsRemainingToDisplay.Add(pos);
        }

        protected void CacheDisplayedObjects() {
            this.displayedObjects = new Dictionary<GridPosition, MapObject>();
            this.lightObjToPos = new Dictionary<MapObject, GridPosition>();
            // Starts by marking every wanted cell as remaining, then clears the ones whose saved
            // light still resolves.
            this.gridsRemainingToDisplay = new HashSet<GridPosition>(this.state.gridsToDisplay);
            foreach (var pair in this.state.displayedObjects) {
                var obj = this.map.GetObjectFromRef<MapObject>(pair.Value);
                // A reference that no longer resolves is logged and skipped, so the cell stays
                // remaining and CityAreaChanged creates a new light there that replaces the stale
                // State entry.
                if (obj == null) {
                    Utils.LogException("Light obj ref is null");
                    continue;
                }
                this.displayedObjects[pair.Key] = obj;
                this.lightObjToPos[obj] = pair.Key;
                this.gridsRemainingToDisplay.Remove(pair.Key);
            }

            this.objectsThatMovedMe = new Dictionary<GridPosition, MapObject>();
            this.objectToMovedLight = new Dictionary<MapObject, GridPosition>();
            foreach (var pair in this.state.objectsThatMovedMe) {
                var matchingLightObj = this.map.GetObjectFromRef<MapObject>(pair.Value);
                if (matchingLightObj == null) {
                    Utils.LogException("Light obj ref is null"); 
                    continue;
                }
                this.objectsThatMovedMe[pair.Key] = matchingLightObj;
                this.objectToMovedLight[matchingLightObj] = pair.Key;
            }
        }
        
        protected void CreateLight(GridPosition pos, WorldPosition displayPos = null) {
            // A given displayPos means a light that has already been pushed to an edge; the flag
            // stops the block check below from pushing it again.
            var resetPos = displayPos != null;
            displayPos = displayPos 
                     ?? pos.ToWorldPosition();
            var lightObj = this.map.ObjectsManager.AddObject(this.lightObjectType.CreateObjectState(displayPos, 0, null));
            // If the map refuses the object, nothing is recorded and the cell stays remaining, to
            // be tried on the next floor change.
            if (lightObj == null) return;
            this.displayedObjects[pos] = lightObj;
            this.lightObjToPos[lightObj] = pos;
            this.state.displayedObjects[pos] = lightObj.GetObjectRef();
            this.gridsRemainingToDisplay.Remove(pos);

            // A new light can land under a large object that was placed earlier; only the first
            // "moves-light" object in the cell is checked.
            var objectCheckingMoveLight = this.map.ObjectsManager.GetObjectsInTile(pos).FirstOrDefault(x => x.Type.HasTag("moves-light"));
            if (objectCheckingMoveLight != null && !resetPos && this.DoesObjBlockALight(objectCheckingMoveLight, out var moveLightObj, out var moveLightPos)) {
                MoveLightObj(moveLightPos, moveLightObj, objectCheckingMoveLight);
            }
        }

        protected void ObjectAdded(MapObject obj) {
            if (this.displayedObjects == null) {
                return;
            }

            if (this.DoesObjBlockALight(obj, out var lightObj, out var lightPos)) {
                this.MoveLightObj(lightPos, lightObj, obj);
            }
        }

        /// <summary>
        /// Finds a light under the inner part of obj; the out values are null when it returns
        /// false.
        /// </summary>
        protected bool DoesObjBlockALight(MapObject obj, out MapObject lightObj, out GridPosition lightPos) {
            lightObj = null;
            lightPos = null;
            // Objects one cell wide or one cell tall have no inner cells, so they never push a
            // light.
            if (!obj.Type.HasTag("moves-light") || obj.Type.Size.x == 1 || obj.Type.Size.y == 1) {
                return false;
            }
            var objPos = obj.PositionCalculator.botLeft;
            foreach (var pos in obj.Positions) {
                // Skips the object's bottom row and left column. For a 3x3 object with bottom-left
                // (4,4), only (5,5), (5,6), (6,5) and (6,6) are checked, and the first light found
                // in Positions order is returned.
                if (pos.x != objPos.x && pos.y != objPos.y) {
                    lightObj = this.displayedObjects.GetOrDefault(pos);
                    if (lightObj != null) {
                        lightPos = pos;
                        return true;
                    }
                }
            }
            return false;
        }

        protected void ObjectRemoved(MapObject obj) {
            if (this.displayedObjects == null) {
                return;
            }
            // Only objects recorded as having pushed a light cause a move back; all other removals
            // are ignored.
            var lightPos = this.objectToMovedLight.GetOrDefault(obj);
            if (lightPos == null) {
                return;
            }
            this.MoveLightBack(lightPos, obj);
        }

        /// <summary>
        /// The light keeps originalPosition as its key in every dictionary and in State; only its
        /// world placement changes.
        /// </summary>
        protected void MoveLightObj(GridPosition originalPosition, MapObject lightObj, MapObject movingObj) {
            this.RemoveLight(originalPosition, lightObj);
            var displayPos = this.CalculateDisplayPositionForObj(originalPosition, movingObj);
            this.CreateLight(originalPosition, displayPos);
            // The push is recorded after CreateLight has stored the new light, keyed by the same
            // cell, so that ObjectRemoved can find it.
            this.state.objectsThatMovedMe[originalPosition] = movingObj.GetObjectRef();
            this.objectsThatMovedMe[originalPosition] = movingObj;
            this.objectToMovedLight[movingObj] = originalPosition;
        }

        protected void MoveLightBack(GridPosition originalPosition, MapObject movingObj) {
            this.RemoveLight(originalPosition, this.displayedObjects[originalPosition]);
            // Recreated at the cell's own world position, which runs the block check again, so
            // another "moves-light" object in that cell can push it once more.
            this.CreateLight(originalPosition);
            this.state.objectsThatMovedMe.Remove(originalPosition);
            this.objectsThatMovedMe.Remove(originalPosition);
            this.objectToMovedLight.Remove(movingObj);
        }

        /// <summary>
        /// Measures the distance from the light's world point to each edge of the object's world
        /// bounds and returns the point on the nearest edge, level with the light.
        /// </summary>
        protected WorldPosition CalculateDisplayPositionForObj(GridPosition originalPosition, MapObject movingObj) {
            var botLeft = movingObj.PositionCalculator.botLeft.ToWorldPosition();
            var topRight = movingObj.PositionCalculator.topRight.ToWorldTopRight();
            var original = originalPosition.ToWorldPosition();
            var dTopX = topRight.y - original.y;
            var dRightX = topRight.x - original.x;
            var dBotX = original.y - botLeft.y;
            var dLeftX = original.x - botLeft.x;

            var possibleMins = new[] {dTopX, dRightX, dBotX, dLeftX};

            // Worked example: with corners (4,4) and (7,7) and the light at (5,6), the distances
            // are top 1, right 2, bottom 2 and left 1, so left wins and the result is (4,6).
            var min = Mathf.Min(possibleMins);


            //bot
            if (min == possibleMins[2]) {
                return new WorldPosition(original.x, botLeft.y);
            }
            //right
            if (min == possibleMins[1]) {
                return new WorldPosition(topRight.x, original.y);
            }
            //left
            if (min == possibleMins[3]) {
                return new WorldPosition(botLeft.x, original.y);
            }
            //top
            return new WorldPosition(original.x, topRight.y);
        }
    }
}
