/*
 * Runs the city expansion tool, where the player buys a new quad of tiles next to the city. On
 * activation it asks QuadManager for the candidate quads and creates one HUD button over each. A
 * button is enabled only when none of the quad's tiles holds an object that blocks expansion.
 * Hovering a button shows a highlight marker on each tile of its quad, and these markers are
 * removed on hover-off or deactivation. Clicking pays for the quad with a free build or with
 * shared costs, adds the quad to the city, and repaints its terrain to match the city centre tile.
 * It then rebuilds every button so they follow the new city border.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class ExpandCityInputMode : InputModeSystem
    {
        // Tracks the tile highlights shown for the hovered quad.
        private Dictionary<GridPosition, GameObject> highlights = new Dictionary<GridPosition, GameObject>();
        private MapInstance map;
        private MapScript mapDisplayScript;

        /// <summary>
        /// Holds one instantiated button per candidate quad. It is refilled by each CreateButtons
        /// call, and each entry is destroyed by RemoveButtons.
        /// </summary>
        private GameObject[] expandButtons;

        /// <summary>
        /// Set only by the six-argument constructor. It is read for the free-build count and for
        /// MarkObjectBuilt after a purchase.
        /// </summary>
        private ConstructionType construction;

        /// <summary>
        /// The buildManager and component arguments are accepted but not stored.
        /// </summary>
        public ExpandCityInputMode(InputManager inputManager, BuildManager buildManager, ConstructionType construction, MapInstance map, MapScript mapDisplayScript, ConstructionComponentBuildMode component) :
            this(inputManager, map, mapDisplayScript)
        {
            this.construction = construction;
        }

        public ExpandCityInputMode(InputManager inputManager, MapInstance map, MapScript mapDisplayScript) :
            base(inputManager)
        {
            this.map = map;
            this.mapDisplayScript = mapDisplayScript;
        }

        public override void ActivateMode(Action onModeDeactivated)
        {
            base.ActivateMode(onModeDeactivated);
            CreateButtons();
        }

        public override void DeactivateMode()
        {
            base.DeactivateMode();
            RemoveButtons();
            DestroyPreviews();
        }

        private void CreateButtons()
        {
            HashSet<GridPosition> possibleQuads = map.QuadManager.GetPossibleExpansionQuads();
            // Maps each candidate quad to whether it can be bought right now. That flag becomes
            // the button's enabled state.
            Dictionary<GridPosition, bool> quads = new Dictionary<GridPosition, bool>();
            foreach (var quad in possibleQuads)
            {
                bool available = true;
                foreach (var tile in map.QuadManager.GetTilesInQuad(quad.x, quad.y))
                {
                    // A single blocked tile marks the whole quad unavailable, so the remaining
                    // tiles are not checked.
                    if (IsTileBlocked(tile, quad))
                    {
                        available = false;
                        break;
                    }
                }

                quads[quad] = available;
            }

            // The array is sized to the candidate count so that RemoveButtons can destroy every
            // button later.
            expandButtons = new GameObject[quads.Count];
            int i = 0;
            foreach (var quad in quads)
            {
                expandButtons[i++] = CreateQuadButton(quad.Key, quad.Value);
            }
        }

        private void RemoveButtons()
        {
            for(int i = 0; i < expandButtons.Length; i++)
            {
                UnityEngine.Object.Destroy(expandButtons[i]);
            }
        }

        private GameObject CreateQuadButton(GridPosition quad, bool enabled)
        {
            var prefab = ResourceLoader<HudButtonScript>.GetResource("Prefabs/UI", "ExpandCityButtonPrefab", false);
            HudButtonScript myHudButton = UnityEngine.Object.Instantiate(prefab);
            // Each button gets its own CostsContainer holding that quad's expansion costs, checked
            // against the shared inventory. The hover text reads from it.
            var costs = myHudButton.gameObject.AddComponent<CostsContainer>();
            costs.Initialize(map.QuadManager.GetExpansionCosts(quad), GameUtils.SharedInventory);
            // The button sits at the quad centre, lifted 0.01 so it renders above the ground.
            myHudButton.transform.position = map.QuadManager.GetQuadCenter(quad.x, quad.y).ToVector3(0.01f);
            // The lambdas capture this quad, its costs and its enabled flag. Because of that,
            // availability is only re-evaluated when the buttons are rebuilt.
            myHudButton.Initialize(new HudButtonData
            {
                onClick = () => QuadSelected(quad),
                sprite = prefab.sprite.sprite,
                complexHoverGetter = () => GetButtonHover(costs, enabled),
                onHover = (hoverOn) => ButtonHovered(quad, hoverOn)
            });
            myHudButton.SetInteractible(enabled);
            return myHudButton.gameObject;
        }

        private void QuadSelected(GridPosition quad)
        {
            // A remaining free build is always spent first, and only then are shared costs
            // charged.
            bool usedFreeBuilding = false;
            if (GameUtils.GetFreeBuildingsAmount(construction) > 0)
            {
                GameUtils.ReduceFreeBuilding(construction);
                usedFreeBuilding = true;
            }
            else if (!DebugSettings.Instance.freeBuildings && !GameUtils.RemoveSharedCosts(map.QuadManager.GetExpansionCosts(quad)))
            {
                // This is reached when no free build is left, the debug free-buildings flag is
                // off, and RemoveSharedCosts failed. The quad is not added.
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.build.cantbuild.nocosts"), "error");
                return;
            }

            // The last argument is true when costs were paid and false when a free build covered
            // the purchase.
            map.QuadManager.AddCityQuadrant(map, quad, true, !usedFreeBuilding);
            
            AudioManager.PlayClipAtCamera("place_expansion");
            // The terrain under the city core's centre tile is the target terrain for every tile
            // of the new quad.
            GridPosition cityCenterGrid = GameUtils.CityCore.CenterPosition.ToGridPosition();
            TerrainType cityTerrain = map.GetTerrainIntile(cityCenterGrid.x, cityCenterGrid.y);

            Dictionary<GridPosition, TerrainType> terrains = new Dictionary<GridPosition, TerrainType>();
            var grids = map.QuadManager.GetTilesInQuad(quad.x, quad.y);
            foreach(GridPosition grid in grids)
            {
                // Only tiles whose terrain differs are queued. For example, if some of the quad's
                // tiles already match, SetTerrains receives only the rest.
                if(map.GetTerrainIntile(grid.x, grid.y) != cityTerrain)
                {
                    terrains[grid] = cityTerrain;
                }
            }

            // The static MapScript.dontRefreshTerrains flag is raised only while SetTerrains runs,
            // then lowered again.
            MapScript.dontRefreshTerrains = true;
            map.SetTerrains(terrains);
            MapScript.dontRefreshTerrains = false;

            ScoreManager.Instance.QuadPurchased();
            map.TakeoffManager.AddCityTiles(grids);

            // The purchase changes which quads border the city, so all buttons are rebuilt.
            // Highlights are dropped because the hovered button is destroyed.
            RemoveButtons();
            DestroyPreviews();
            CreateButtons();

            // Runs after every successful purchase, whether free or paid.
            SystemsManager.Instance.BuildManager.MarkObjectBuilt(construction.ConstructedObject);
        }

        private IEnumerable<DisplayBuilderWidgetData> GetButtonHover(CostsContainer costs, bool enabled)
        {
            List<DisplayBuilderWidgetData> result = new List<DisplayBuilderWidgetData>();
            int freeBuildings = GameUtils.GetFreeBuildingsAmount(construction);
            // While free builds remain, the tooltip shows only the free-build count, without costs
            // or the blocked line.
            if (freeBuildings > 0)
            {
                result.AddText(TextUtils.GetText("hud.construction.free-builds", freeBuildings));
                return result;
            }

            result.AddCosts(costs);
            if(!enabled)
            {
                // Blocked quads get an extra line under their costs, coloured with the hex colour
                // given here.
                result.AddText(GameUtils.GetTextWithColor(TextUtils.GetText("general.blocked"), "#E27D7F"));
            }

            return result;
        }

        private void ButtonHovered(GridPosition quad, bool hoverOn)
        {
            // Hover-on creates a marker for each tile of the quad. Hover-off removes only this
            // quad's tiles from the shared highlights dictionary.
            foreach (var tile in map.QuadManager.GetTilesInQuad(quad.x, quad.y))
            {
                if (hoverOn)
                {
                    CreateHighlight(tile, quad);
                } 
                else if (highlights.ContainsKey(tile))
                {
                    UnityEngine.Object.Destroy(highlights[tile]);
                    highlights.Remove(tile);
                }
            }
        }

        private void DestroyPreviews()
        {
            foreach (var highlight in highlights.Values)
            {
                UnityEngine.Object.Destroy(highlight);
            }
            highlights.Clear();
        }

        private GameObject CreateHighlight(GridPosition pos, GridPosition quad)
        {
            // Reusing an existing marker keeps repeated hover-on events from stacking duplicate
            // objects on the same tile.
            if (highlights.ContainsKey(pos))
            {
                return highlights[pos];
            }

            string prefab = IsTileBlocked(pos, quad) ? "TileHighlightBlockedPrefab" : "TileHighlightAvailablePrefab";
            var prefabHighlight = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", prefab, false);
            // The marker is placed 0.01 above the floor height of that tile.
            var highlight = UnityEngine.Object.Instantiate(prefabHighlight, pos.ToWorldCenter().ToVector3(0.01f + map.FloorHeightManager.GetHeight(pos)), prefabHighlight.transform.rotation);
            highlights[pos] = highlight;
            return highlight;
        }

        private bool IsTileBlocked(GridPosition pos, GridPosition quad)
        {
            // A tile is blocked when any of its possible blockers blocks expansion of this
            // particular quad.
            return map.GetPossibleBlockersInTileObj(pos).Where(x => DoesBlockExpansion(x, quad)).Any();
        }

        private bool DoesBlockExpansion(MapObject obj, GridPosition quad)
        {
            // Objects whose BlockAround component lacks the "block-obj" tag never block.
            if(!(obj.Type.TypeComponents.GetComponentOfType<MapObjTypeComponentBlockAround>() as IHasTags).HasTag("block-obj"))
            {
                return false;
            }

            var quadManager = map.QuadManager;
            // An object that also covers a tile in another quad always blocks. For example, a
            // two-tile object with one tile outside the quad returns true.
            foreach(var positions in obj.Positions)
            {
                if(quadManager.GetTileQuadrant(positions.x, positions.y) != quad)
                {
                    return true;
                }
            }

            // An object lying entirely inside the quad blocks only if it cannot move in either way
            // and has no construction.
            return !obj.Type.CanMoveWhenNoRaid && !obj.Type.CanMoveAnyTime && obj.Type.GetConstruction() == null;
        }
    }
}
