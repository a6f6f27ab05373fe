/*
 * Keeps a crowd of decorative walking citizens in step with the map's worker count. Map object add
 * and remove events keep sets of city tiles and blocked tiles, plus a count per tile of the nearby
 * non-city objects. Tiles that are free city tiles and border at least one non-city object are the
 * start and end points for walks. Simulate runs a spawn check on a timer, compares the wanted
 * citizen count with the current one, builds breadth-first routes through those tiles and creates
 * citizens along them. It then ticks every citizen and drops those that report they are finished,
 * and onCitizenAdded and onCitizenRemoved tell listeners about each change.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class CitizenDisplayManager
    {
        private MapInstance map;
        /// <summary>
        /// Live citizens; each is ticked by Simulate and removed, with onCitizenRemoved raised,
        /// once its own Simulate returns false.
        /// </summary>
        private HashSet<CitizenDisplayInstance> citizens = new HashSet<CitizenDisplayInstance>();
        /// <summary>
        /// Tiles covered by any object that is neither flagged IgnoreCitizens nor a city tile.
        /// </summary>
        private HashSet<GridPosition> blockedPositions = new HashSet<GridPosition>();
        private HashSet<GridPosition> cityPositions = new HashSet<GridPosition>();
        /// <summary>
        /// City tiles not in blockedPositions, updated one tile at a time by CheckBlockedAndSetTile
        /// rather than recomputed.
        /// </summary>
        private HashSet<GridPosition> freeCityPositions = new HashSet<GridPosition>();
        /// <summary>
        /// For each tile, how many non-city objects have it among their one-step neighbours;
        /// entries are removed when the count reaches zero, so every key has a positive count.
        /// </summary>
        private Dictionary<GridPosition, int> neighborCounts = new Dictionary<GridPosition, int>();
        private CitizenDisplayDef displayDef = new CitizenDisplayDef();

        private int minWalkDistance;
        private int maxWalkDistance;
        private RangeValue speed;

        public event Action<IDisplayedEntity> onCitizenAdded, onCitizenRemoved;

        // Citizen appear logic
        private bool firstCheck = true;
        /// <summary>
        /// Citizens still playing their appear puff; Simulate counts them as present so they are
        /// not spawned twice.
        /// </summary>
        private int citizensInAppearAnimation;
        /// <summary>
        /// Scaled by the settings multiplier in SetCitizenMultiplier, then multiplied by the worker
        /// count to get the wanted number of citizens.
        /// </summary>
        private float populationToCitizenRatio;
        private int maxCitizens;
        /// <summary>
        /// Starts at 1, so a multiplier of exactly 1 keeps the unscaled config values read in the
        /// constructor.
        /// </summary>
        private float lastMultiplier = 1f;
        private ItemType popItem;
        private RangeValue appearCheckTime;
        private RangeValue maxAppearPerCheck;
        /// <summary>
        /// Seconds left before the next spawn check; zero or below means a check is due.
        /// </summary>
        private float nextCheckTime;

        public CitizenDisplayManager(MapInstance map)
        {
            this.map = map;
            // Subscribing before caching existing objects means later objects take the same
            // ObjectAdded path as the ones already on the map.
            Register();
            CacheExistingObjets();

            minWalkDistance = GameConfig.Config.GetValue<int>("display.citizens.min-walk-distance");
            maxWalkDistance = GameConfig.Config.GetValue<int>("display.citizens.max-walk-distance");
            speed = GameConfig.Config.GetValue<RangeValue>("display.citizens.walk-speed");

            populationToCitizenRatio = GameConfig.Config.GetValue<float>("display.citizens.pop-to-char-ratio");
            maxCitizens = GameConfig.Config.GetValue<int>("display.citizens.max-chars");
            appearCheckTime = GameConfig.Config.GetValue<RangeValue>("display.citizens.appear-check-interval");
            maxAppearPerCheck = GameConfig.Config.GetValue<RangeValue>("display.citizens.max-appear-per-check");

            popItem = TypesManager.GetByKeyWithNull<ItemType>("worker");

            // The setting is a percentage: for example "50" gives 0.5, which halves the ratio and
            // the citizen cap. The call also clears citizens and zeroes the timer, so the first
            // Simulate checks at once.
            SetCitizenMultiplier(Utils.ParseFloat(SettingsWindowScript.CitizensAmount) / 100f);
        }

        /// <summary>
        /// The main function, adds and removes citizens from the scene and ticks movement
        /// </summary>
        /// <param name="deltaTime"></param>
        /// <param name="unscaledTime"></param>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            // The timer only runs while deltaTime is above zero, but it counts down by
            // unscaledTime rather than deltaTime.
            if (deltaTime > 0)
            {
                nextCheckTime -= unscaledTime;
            }
            if (maxCitizens > 0 && nextCheckTime <= 0)
            {
                int currentCitizens = citizens.Count + citizensInAppearAnimation;
                // Example: ratio 0.1 and 250 workers round to 25, capped by maxCitizens 20; with
                // 12 citizens present this leaves 8. The result is negative when there are too
                // many, and then nothing spawns, but no citizen is removed here.
                int desiredCitizens = Mathf.Min(maxCitizens, Mathf.RoundToInt(populationToCitizenRatio * GameUtils.GetSharedItemCount(popItem))) - currentCitizens;

                // Until the first check finds something to spawn, the timer stays at or below
                // zero, so the check repeats on the next call.
                if (!firstCheck || desiredCitizens > 0)
                {
                    // The very first spawn fills the whole gap at once. Later checks add at most a
                    // random maxAppearPerCheck amount: for example, 8 wanted and a roll of 3 gives
                    // 3.
                    desiredCitizens = firstCheck ? desiredCitizens : Mathf.Min(desiredCitizens, maxAppearPerCheck.GetRandomInt());

                    if (desiredCitizens > 0)
                    {
                        // Computed once and shared by every citizen made in this check; when no
                        // tile qualifies, nothing spawns.
                        var positions = GetValidStartEndPositions();
                        if (positions.Count > 0)
                        {
                            for (int i = 0; i < desiredCitizens; i++)
                            {
                                // CreateCitizen returns without adding anything when no route is
                                // found, so fewer citizens than requested can appear.
                                CreateCitizen(positions);
                            }
                        }
                    }

                    nextCheckTime = appearCheckTime.GetRandomFloat();
                    firstCheck = false;
                }
            }

            // Iterates over a copy because RemoveCitizen changes the set during the loop.
            var currentCitizensArray = citizens.ToArray();
            foreach (var citizen in currentCitizensArray)
            {
                if (!citizen.Simulate(deltaTime, unscaledTime))
                {
                    RemoveCitizen(citizen);
                }
            }
        }

        /// <summary>
        /// Config values are re-read and scaled only when the multiplier changes; for example,
        /// max-chars 20 at 0.5 rounds to 10. Citizens are reset on every call regardless.
        /// </summary>
        public void SetCitizenMultiplier(float mul)
        {
            if (lastMultiplier != mul)
            {
                populationToCitizenRatio = GameConfig.Config.GetValue<float>("display.citizens.pop-to-char-ratio") * mul;
                maxCitizens = Mathf.RoundToInt(GameConfig.Config.GetValue<int>("display.citizens.max-chars") * mul);

                lastMultiplier = mul;
            }

            ResetCitizens();
        }

        /// <summary>
        /// Removes every citizen, raising onCitizenRemoved for each, and zeroes the timer so the
        /// next Simulate runs a spawn check right away; firstCheck is left as it is.
        /// </summary>
        public void ResetCitizens()
        {
            foreach (var citizen in citizens.ToList())
            {
                RemoveCitizen(citizen);
            }

            nextCheckTime = 0;
        }

        #region Pathfinding

        /// <summary>
        /// Tries up to ten random start tiles and returns the first route longer than one tile,
        /// since a one-tile route would not move. Returns null when all ten attempts fail.
        /// </summary>
        public List<GridPosition> GetFreeRoute(HashSet<GridPosition> validStartEndPos)
        {
            for (int i = 0; i < 10; i++)
            {
                var startPos = validStartEndPos.GetRandomElement();
                var path = GetRouteFromStartPosition(startPos, validStartEndPos);
                if (path != null && path.Count != 1)
                {
                    return path;
                }
            }
            return null;
        }

        #endregion

        #region Adding/Removing

        /// <summary>
        /// Builds the candidate set itself when none is passed. Each citizen gets its own random
        /// speed, and listeners hear of it before it joins the set.
        /// </summary>
        public void CreateCitizen(HashSet<GridPosition> validStartEndPos = null)
        {
            if (validStartEndPos == null)
            {
                validStartEndPos = GetValidStartEndPositions();
            }

            var path = GetFreeRoute(validStartEndPos);
            if (path == null)
            {
                return;
            }

            CitizenDisplayInstance newCitizen = new CitizenDisplayInstance(path, displayDef, speed.GetRandomFloat());
            onCitizenAdded?.Invoke(newCitizen);
            citizens.Add(newCitizen);
        }

        /// <summary>
        /// Copies the renderer's shared material so the texture swap affects only the returned
        /// copy; the texture name is textureName followed by the random roll plus one.
        /// </summary>
        public Material GetRandomMaterial(Renderer renderer)
        {
            var material = new Material(renderer.sharedMaterial);
            var randomInd = RandomGenerator.StaticInt(0, texturesCount) + 1;
            material.SetTexture("_MainTex", Utils.GetTexture("Prefabs/Citizens/Textures", textureName + randomInd, false));
            return material;
        }

        #endregion

        #region Highlight debug

        private bool highlightActive = false;
        /// <summary>
        /// Debug aid that shows or hides markers on the start and end tiles computed at the moment
        /// it is toggled on.
        /// </summary>
        public void ToggleAvailableTilesHighlight()
        {
            if (!highlightActive)
            {
                DebugTileMarker.Create("people-spawn-tiles", map, GetValidStartEndPositions());
            }
            else
            {
                DebugTileMarker.RemoveMarker("people-spawn-tiles");
            }
            highlightActive = !highlightActive;
        }
        #endregion

        #region Prop
        private const float hatChance = 0.5f;
        private const int hatNums = 6;
        const string prefabName = "citizenprop";
        const string textureName = "citizen1_color";
        const int texturesCount = 10;

        readonly int[] hatToPlaceholder = new int[]
        {
            0, 2, 0, 0, 1,0
        };

        /// <summary>
        /// When the random value exceeds hatChance, no prop is given: the prefab is null and the
        /// placeholder is 0. Otherwise the roll plus one picks the prefab named prefabName plus
        /// that number, and the same number minus one indexes hatToPlaceholder, whose six entries
        /// match hatNums.
        /// </summary>
        public void GetRandomPropAndPlaceholder(out GameObject propPrefab, out int propPlaceholderIndex)
        {
            if (RandomGenerator.StaticRandomValue() > hatChance)
            {
                propPrefab = null;
                propPlaceholderIndex = 0;
                return;
            }

            var num = RandomGenerator.StaticInt(0, hatNums) +1;
            propPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Citizens", prefabName + num, false);
            propPlaceholderIndex = GetPlaceholderForProp(num-1);
        }

        protected int GetPlaceholderForProp(int propIndex)
        {
            return hatToPlaceholder[propIndex];
        }
        #endregion

        #region Private

        /// <summary>
        /// Counterpart of CreateCitizen: the citizen leaves the set before listeners hear of its
        /// removal.
        /// </summary>
        protected void RemoveCitizen(CitizenDisplayInstance citizen)
        {
            citizens.Remove(citizen);
            onCitizenRemoved?.Invoke(citizen);
        }

        /// <summary>
        /// Places the appear effect at the floor height of the tile, so it sits on raised ground.
        /// </summary>
        protected void CreatePuff(WorldPosition pos)
        {
            GameObject complete = ResourceLoader<GameObject>.GetResource("Prefabs/Effects", "EffectCitizenAppearPrefab", false);
            var puff = UnityEngine.Object.Instantiate(complete);
            puff.transform.position = pos.ToVector3(map.FloorHeightManager.GetHeight(pos.ToGridPosition()));
        }
        /// <summary>
        /// Plays the puff and notifies listeners after 0.3 seconds without touching the citizens
        /// set; as a coroutine it needs a MonoBehaviour to run it.
        /// </summary>
        protected IEnumerator DestroyCitizenInSeconds(CitizenDisplayInstance citizen)
        {
            var time = 0.3f;
            CreatePuff(citizen.CenterPosition);
            yield return new WaitForSeconds(time);
            onCitizenRemoved?.Invoke(citizen);
        }

        /// <summary>
        /// Counts the citizen as appearing while the 0.3-second puff plays, so the spawn count in
        /// Simulate includes it, then notifies listeners and adds it to the set.
        /// </summary>
        protected IEnumerator AddCitizenInSeconds(CitizenDisplayInstance citizen)
        {
            var time = 0.3f;
            citizensInAppearAnimation++;

            CreatePuff(citizen.CenterPosition);
            yield return new WaitForSeconds(time);

            citizensInAppearAnimation--;

            onCitizenAdded?.Invoke(citizen);
            citizens.Add(citizen);
        }

        #region Positions

        /// <summary>
        /// Feeds objects already on the map through ObjectAdded so the tile sets match the map at
        /// construction.
        /// </summary>
        protected void CacheExistingObjets()
        {
            var objects = map.ObjectsManager.Objects;
            foreach (var item in objects)
            {
                ObjectAdded(item);
            }
        }

        protected void Register()
        {
            map.ObjectsManager.onObjectAdded += ObjectAdded;
            map.ObjectsManager.onObjectRemoved += ObjectRemoved;
        }

        /// <summary>
        /// A non-city object blocks its own tiles and adds one to the neighbour count of the tiles
        /// around it, while a city tile object only adds walkable tiles. Objects flagged
        /// IgnoreCitizens change nothing.
        /// </summary>
        protected void ObjectAdded(MapObject obj)
        {
            if (obj.Type.IgnoreCitizens)
            {
                return;
            }

            if (obj.Type.Key != ConfigConstants.ObjectCityTile)
            {
                foreach (var tile in obj.Positions)
                {
                    blockedPositions.Add(tile);
                    // Updates the free set in case this tile is also a city tile.
                    CheckBlockedAndSetTile(tile);
                }

                ModifyNeighborCount(obj, 1);

                return;
            }

            foreach (var tile in obj.Positions)
            {
                AddCityTile(tile);
            }

        }

        /// <summary>
        /// Mirror of ObjectAdded: the same tiles are unblocked and the same neighbours lose one
        /// count, so counts return to their earlier values when the object's positions are
        /// unchanged.
        /// </summary>
        protected void ObjectRemoved(MapObject obj)
        {
            if (obj.Type.IgnoreCitizens)
            {
                return;
            }

            if (obj.Type.Key != ConfigConstants.ObjectCityTile)
            {
                foreach (var tile in obj.Positions)
                {
                    blockedPositions.Remove(tile);
                    CheckBlockedAndSetTile(tile);
                }

                ModifyNeighborCount(obj, -1);

                return;
            }

            foreach (var tile in obj.Positions)
            {
                RemoveCityTile(tile);
            }

        }

        /// <summary>
        /// The tile enters freeCityPositions only if no object blocks it.
        /// </summary>
        protected void AddCityTile(GridPosition pos)
        {
            cityPositions.Add(pos);
            CheckBlockedAndSetTile(pos);
        }

        /// <summary>
        /// Drops the tile from both sets directly, since a tile that is not a city tile is never
        /// free.
        /// </summary>
        protected void RemoveCityTile(GridPosition pos)
        {
            cityPositions.Remove(pos);
            freeCityPositions.Remove(pos);
        }

        /// <summary>
        /// Keeps freeCityPositions equal to cityPositions minus blockedPositions for one tile;
        /// tiles that are not city tiles are ignored.
        /// </summary>
        protected void CheckBlockedAndSetTile(GridPosition pos)
        {
            if (!cityPositions.Contains(pos))
            {
                return;
            }

            if (!blockedPositions.Contains(pos))
            {
                freeCityPositions.Add(pos);
            }
            else
            {
                freeCityPositions.Remove(pos);
            }
        }

        /// <summary>
        /// Searches in four directions, stepping only on tiles in validStartEndPos, with the search
        /// distance set from minWalkDistance to maxWalkDistance. It picks one reachable tile at
        /// random and returns the breadth-first route to it, or null when none is found.
        /// </summary>
        protected List<GridPosition> GetRouteFromStartPosition(GridPosition startPos, HashSet<GridPosition> validStartEndPos)
        {
            var searcher = new MapSearcher(map.Size);
            searcher.SetAllowDiagonal(false).SetSearchDistance(minWalkDistance, maxWalkDistance).SetValidFunc((x, y) =>
            {
                return validStartEndPos.Contains(new GridPosition(x, y));
            });

            var valids = searcher.GetConnectedNeighbors(startPos);
            var selectedEndOption = valids.GetRandomElement();
            if (selectedEndOption == null)
            {
                return null;
            }

            return searcher.GetBFSRoute(startPos, x => x == selectedEndOption);
        }

        /// <summary>
        /// Runs an eight-direction search of distance one around the object's tiles; delta is +1 on
        /// add and -1 on remove. Example: two buildings beside the same tile give it a count of 2,
        /// and removing one leaves 1, so the tile stays a candidate.
        /// </summary>
        protected void ModifyNeighborCount(MapObject obj, int delta)
        {
            var searcher = new MapSearcher(map.Size);
            searcher.SetAllowDiagonal(true).SetSearchDistance(1, 1);
            var neighbors = searcher.GetConnectedNeighbors(obj.Positions);
            foreach (var neighbor in neighbors)
            {
                var count = neighborCounts.GetOrDefault(neighbor, 0) + delta;
                if (count <= 0)
                {
                    neighborCounts.Remove(neighbor);
                }
                else
                {
                    neighborCounts[neighbor] = count;
                }
            }
        }
        #region Outside city routes

        /// <summary>
        /// Candidates are free city tiles that border at least one non-city object; each call
        /// returns a new set.
        /// </summary>
        protected HashSet<GridPosition> GetValidStartEndPositions()
        {
            return new HashSet<GridPosition>(neighborCounts.Keys.Where(x => (freeCityPositions.Contains(x))));
        }
        #endregion
        #endregion

        #endregion

    }
}
