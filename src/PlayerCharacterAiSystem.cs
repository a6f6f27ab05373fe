/*
 * Turns player input into actions for the player's character each frame. Simulate runs ExecuteAi,
 * which first lets an ability charge suppress the frame and skips everything while the camera is
 * free. Otherwise it runs attacking, interactions, movement and quickslots, in that order. The
 * controller component is captured by a handler registered in the constructor, and config values
 * are read once there. Speed, last direction, per-slot mouse flags and the shown interaction hint
 * persist between frames. ClampMovement with IsDestFree and IsEdgeFree checks each step against
 * the "block-player" blocker map and slides along one axis when the full step is blocked.
 */
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;
using System;
using System.Linq;

namespace RalsaNo
{
    public class PlayerCharacterAiSystem
    {
        /// <summary>
        /// Backing field for PlayerCharacter; it is filled from PlayerCharacter.Instance on first
        /// access, and queried again on later accesses if that was null.
        /// </summary>
        protected PlayerCharacter _playerCharacter;
        /// <summary>
        /// Assigned by the handler registered in the constructor; Simulate passes it through
        /// unchecked, and HandleMovement dereferences it.
        /// </summary>
        protected UnitComponentPlayerCharacterController playerController;
        protected MapInstance map;
        protected EntityFilterType entityFilter;
        protected BlockedTilesManager blockedTilesManager;
        protected Infrastructure.TypesManager typesManager;
        protected PlayerCharacter PlayerCharacter => _playerCharacter ?? (_playerCharacter = PlayerCharacter.Instance);
        /// <summary>
        /// Speed ramped between frames, from 0 up to the frame's target speed; HandleMovement's
        /// local currentSpeed shadows it and holds the target.
        /// </summary>
        protected float currentSpeed = 0;
        /// <summary>
        /// Rate is target speed divided by this, so with speed 5 the ramp is 50 per second: at
        /// deltaTime 0.02 each frame adds 1, reaching full speed after 5 frames.
        /// </summary>
        protected const float accelerationTime = 0.1f; //seconds
        protected float slowdownMultiplier;
        protected float sprintMultiplier;
        protected float sprintHeatPerSec;
        /// <summary>
        /// Direction moved last frame, reused to keep sliding while decelerating after input stops.
        /// </summary>
        protected Infrastructure.WorldPosition lastDirection = Infrastructure.WorldPosition.Zero;
        /// <summary>
        /// Entry whose hint is on screen; hiding it later uses its own ActionText, so the hint can
        /// be removed after the detector loses it.
        /// </summary>
        protected InteractableEntry displayedInteractable = null;
        /// <summary>
        /// Countdown for the current ability charge; at zero or below, no countdown is running.
        /// </summary>
        protected float abilityChargingTimeRemaining = 0;
        /// <summary>
        /// One flag per weapon slot, grown on demand; true means the current press is ignored until
        /// the button is released.
        /// </summary>
        protected List<bool> ignoreCurrentMousePress = new List<bool>();
        /// <summary>
        /// Fraction of a tile from a border within which a blocked tile can still be entered
        /// through IsEdgeFree.
        /// </summary>
        float gridEdgeDistance;
        /// <summary>
        /// Refreshed at the start of every ClampMovement call and read by IsDestFree and the
        /// neighbour search.
        /// </summary>
        bool[,] blockedTiles;

        /// <summary>
        /// Sprint settings fall back to zero heat and a multiplier of 1, so missing keys make
        /// sprinting have no effect; the slowdown and edge-distance keys are read with GetValue.
        /// </summary>
        public PlayerCharacterAiSystem(MapInstance map, BlockedTilesManager blockedTilesManager, Infrastructure.TypesManager typesManager)
        {
            this.map = map;
            this.blockedTilesManager = blockedTilesManager;
            this.typesManager = typesManager;
            this.entityFilter = typesManager.GetByKey<EntityFilterType>("block-player");

            map.UnitsManager.RegisterComponentHandler<UnitComponentPlayerCharacterController>(x =>
            {
                playerController = x;
            });
            slowdownMultiplier = GameConfig.Config.GetValue<float>("config.combat.slowdown-multiplier");
            sprintHeatPerSec = GameConfig.Config.GetValueOrDefault<float>("config.mech.sprinting.heat-per-sec", 0);
            sprintMultiplier = GameConfig.Config.GetValueOrDefault<float>("config.mech.sprinting.speed-mul", 1f);
            gridEdgeDistance = GameConfig.Config.GetValue<float>("config.mech.grid-edge-distance-for-move");
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            ExecuteAi(playerController, deltaTime, unscaledTime);
        }

        protected void ExecuteAi(UnitComponentPlayerCharacterController aiComponent, float deltaTime, float unscaledTime)
        {
            if (!HandleAbilityCharging(aiComponent, deltaTime, unscaledTime))
            {
                return;
            }

            if (CameraScript.Instance.CurrentlyFreeCamera)
            {
                return;
            }

            HandleAttacking(aiComponent, deltaTime, unscaledTime);
            HandleInteractions(aiComponent, deltaTime, unscaledTime);
            HandleMovement(aiComponent, deltaTime, unscaledTime);
            HandleQuickslots(aiComponent, deltaTime, unscaledTime);
        }

        /// <summary>
        /// Returns false when the rest of the frame must be skipped. The first frame with an effect
        /// starts the countdown and skips. Later frames count down and skip only if the effect
        /// locks the character. Example: ChargeTime 0.5, deltaTime 0.2 gives 0.5 (skip), 0.3, 0.1,
        /// then -0.1, which ends the charge and skips.
        /// </summary>
        protected bool HandleAbilityCharging(UnitComponentPlayerCharacterController aiComponent, float deltaTime, float unscaledTime)
        {
            if (abilityChargingTimeRemaining > 0 && PlayerCharacter.AbilityChargingEffect != null)
            {
                abilityChargingTimeRemaining -= deltaTime;
                if (abilityChargingTimeRemaining <= 0)
                {
                    PlayerCharacter.EndAbilityCharging();
                    return false;
                }
                if (PlayerCharacter.AbilityChargingEffect.IsLockCharacter)
                {
                    return false;
                }
            }
            else if (PlayerCharacter.AbilityChargingEffect != null)
            {
                // If ChargeTime is 0 or less, there is nothing to count down, so the charge ends
                // on this frame.
                abilityChargingTimeRemaining = PlayerCharacter.AbilityChargingEffect.ChargeTime;
                if (abilityChargingTimeRemaining <= 0)
                {
                    PlayerCharacter.EndAbilityCharging();
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Weapon slot i is driven by mouse button i, and every weapon is simulated every frame,
        /// with attack forced off in management mode.
        /// </summary>
        protected void HandleAttacking(UnitComponentPlayerCharacterController aiComponent, float deltaTime, float unscaledTime)
        {
            bool isAttacking = false;
            for (int i = 0; i < PlayerCharacter.PlayerEquipment.WeaponBehaviours.Length; i++)
            {
                if (ManagementModeSystem.IsActive)
                {
                    PlayerCharacter.PlayerEquipment.WeaponBehaviours[i].Simulate(deltaTime, unscaledTime, false);
                }
                else
                {
                    if (ignoreCurrentMousePress.Count <= i)
                    {
                        ignoreCurrentMousePress.Add(false);
                    }

                    bool mousedown = InputManager.Instance.IsMouseHeld(i);
                    var wasDefaultInputAtStart = SystemsManager.Instance.WasDefaultInputAtStart;
                    // A button held while WasDefaultInputAtStart is false marks the slot ignored;
                    // only a frame with the button up clears the mark, so that press never fires
                    // even after the flag turns true.
                    if (mousedown && !wasDefaultInputAtStart)
                    {
                        ignoreCurrentMousePress[i] = true;
                    }
                    else if (!mousedown)
                    {
                        ignoreCurrentMousePress[i] = false;
                    }
                    // An attack needs no overheat, no blocking UI under the pointer, the button
                    // held and the press not ignored.
                    var wouldAttack = !PlayerCharacter.IsOverheat && !InputManager.IsPointerOverBlockingUi() && mousedown && !ignoreCurrentMousePress[i];
                    isAttacking |= wouldAttack;
                    PlayerCharacter.PlayerEquipment.WeaponBehaviours[i].Simulate(deltaTime, unscaledTime, wouldAttack);
                }
            }
            // True if any slot attacked this frame; management mode leaves it false.
            PlayerCharacter.IsAttackCharging = isAttacking;
        }

        protected void HandleInteractions(UnitComponentPlayerCharacterController aiComponent, float deltaTime, float unscaledTime)
        {
            // Management mode hides any shown hint and skips interactions.
            if (ManagementModeSystem.IsActive)
            {
                if (displayedInteractable != null)
                {
                    SystemsManager.Instance.PanelManager.HideContextHintsWindow(displayedInteractable.interactableComponent.ActionText);
                    displayedInteractable = null;
                }
                return;
            }

            InteractableEntry interactable = GetInteractableEntry();

            if (interactable != null && InputManager.Instance.IsKeyDown(KeyId.Interact))
            {
                // Any running action is cancelled before the interaction's timed action starts,
                // with its PerformTime and PerformingText.
                PlayerCharacter.CancelAction();
                PlayerCharacter.StartAction(() =>
                {
                    interactable.interactableComponent.PerformAction(interactable.mapEntity, PlayerCharacter);
                }, interactable.interactableComponent.PerformTime, interactable.interactableComponent.PerformingText);
            }

            // The hint stays hidden while an action runs, including the interaction just started.
            bool showInteractable = interactable != null && !PlayerCharacter.IsPerformingAction;
            // When the interactable changes, the old hint is hidden here and the new one shown
            // below in the same frame.
            if (displayedInteractable != null && (!showInteractable || displayedInteractable != interactable)) // no longer available
            {
                SystemsManager.Instance.PanelManager.HideContextHintsWindow(displayedInteractable.interactableComponent.ActionText);
                displayedInteractable = null;
            }

            if (showInteractable && displayedInteractable == null) // new interactable is available
            {
                SystemsManager.Instance.PanelManager.ShowContextHintsWindow(interactable.interactableComponent.ActionText);
                displayedInteractable = interactable;
            }
        }

        protected void HandleMovement(UnitComponentPlayerCharacterController aiComponent, float deltaTime, float unscaledTime)
        {
            Unit unit = aiComponent.Unit;

            // Target speed for this frame: unit speed, times sprintMultiplier when sprinting;
            // sprinting is refused while slowed.
            float currentSpeed = unit.Speed;
            bool sprinting = !PlayerCharacter.IsSlowdown && InputManager.Instance.IsKeyHeld(KeyId.Sprint);
            currentSpeed *= sprinting ? sprintMultiplier : 1;

            WorldPosition direction = aiComponent.GetMoveDirection();
            if (direction.IsZero())
            {
                // Decelerates toward zero at the same rate as acceleration. Example: target 5,
                // stored 5, deltaTime 0.05 gives 5 - 50 * 0.05 = 2.5, then 0 on the next frame.
                this.currentSpeed = Mathf.Clamp(this.currentSpeed - (currentSpeed / accelerationTime) * deltaTime, 0, currentSpeed);

                if (this.currentSpeed > 0)
                {
                    // decelerate in last direction
                    direction = lastDirection;
                }
            }
            else
            {
                // Movement input cancels any running action before speeding up.
                PlayerCharacter.CancelAction();
                this.currentSpeed = Mathf.Clamp(this.currentSpeed + (currentSpeed / accelerationTime) * deltaTime, 0, currentSpeed);
            }

            if (direction.x != 0 || direction.y != 0)
            {
                // The slowdown multiplier scales only this step, not the stored speed, so leaving
                // slowdown does not reset the ramp.
                var newPos = unit.CenterPosition + direction * (this.currentSpeed * deltaTime * GetSlowdownMultiplier());
                aiComponent.CancelCommands();

                // The proposed position is corrected against blocked tiles and flight limits
                // before being applied.
                unit.SetPosition(ClampMovement(unit.CenterPosition, newPos));

                if (sprinting)
                {
                    // Heat is added whenever a step is attempted while sprinting, even if
                    // ClampMovement keeps the unit in place.
                    PlayerCharacter.IncreaseHeat(sprintHeatPerSec * deltaTime);
                }
            }

            // Stays zero once the unit has stopped, since direction is then zero.
            lastDirection = direction;
        }

        protected void HandleQuickslots(UnitComponentPlayerCharacterController aiComponent, float deltaTime, float unscaledTime)
        {
            if (ManagementModeSystem.IsActive)
                return;
            for (int i = 0; i < PlayerQuickbar.QuickSlotCount; i++)
            {
                // Slot i maps to the key named "Alpha" plus i + 1, so slot 0 is Alpha1.
                if (InputManager.Instance.IsUnityKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + (i + 1)), true))
                {
                    var item = PlayerCharacter.Quickbar.GetItem(i);
                    if (item != null)
                    {
                        PlayerCharacter.CancelAction();
                        PlayerCharacter.UseQuickbar(item);
                    }
                }
            }
        }

        protected float GetSlowdownMultiplier()
        {
            if (!PlayerCharacter.IsSlowdown)
            {
                return 1f;
            }
            else
            {
                return slowdownMultiplier;
            }
        }

        /// <summary>
        /// Returns null when the script or its list is missing; otherwise the first entry in the
        /// detector's order whose interaction is available.
        /// </summary>
        protected InteractableEntry GetInteractableEntry()
        {
            if (PlayerCharacterScript.Instance == null)
                return null;
            var interactables = PlayerCharacterScript.Instance.interactionDetector.GetInteractables();
            if (interactables == null)
                return null;
            return interactables.FirstOrDefault(x => x.interactableComponent.HasInteractionAvailable());
        }

        /// <summary>
        /// Returns where the unit may go this frame: a nearby free tile centre if it stands on a
        /// blocked tile, the destination if allowed, or else a one-axis slide, or the source.
        /// </summary>
        protected WorldPosition ClampMovement(WorldPosition source, WorldPosition dest)
        {
            blockedTiles = blockedTilesManager.GetOrCreateBlockerMap(entityFilter).blockedTiles;
            var sourceGrid = source.ToGridPosition();
            GridPosition destGrid = dest.ToGridPosition();

            // Standing on a blocked tile ignores dest and snaps to the centre of the closest valid
            // tile found without diagonals.
            if (!IsDestFree(source, sourceGrid))
            {
                // current tile is not walkable here => attempt computing a close one
                var posOut = new MapSearcher(map.Size)
                            .SetAllowDiagonal(false)
                            .SetValidFunc((x, y) => !blockedTiles[x, y])
                            .GetClosestValidNeighbor(sourceGrid).ToWorldCenter();

                return posOut;
            }

            // While in the air, a destination also has to be a city tile.
            if (IsDestFree(dest, destGrid) && (!map.TakeoffManager.IsInAir || map.CityAreaManager.IsCityTile(destGrid)))
            {
                return dest;
            }

            // Slide candidates keep one axis of the move and drop the other.
            WorldPosition tryX = new WorldPosition(dest.x, source.y);
            WorldPosition tryY = new WorldPosition(source.x, dest.y);
            GridPosition tryXGrid = tryX.ToGridPosition();
            GridPosition tryYGrid = tryY.ToGridPosition();
            var destDelta = dest - source;
            var tryXFree = IsDestFree(tryX, tryXGrid);
            var tryYFree = IsDestFree(tryY, tryYGrid);
            if (map.TakeoffManager.IsInAir)
            {
                var tryYFly = map.CityAreaManager.IsCityTile(new GridPosition(tryYGrid.x, tryYGrid.y));
                var tryXFly = map.CityAreaManager.IsCityTile(new GridPosition(tryXGrid.x, tryXGrid.y));
                // In the air, each slide candidate also needs a city tile.
                tryYFree &= tryYFree && tryYFly;
                tryXFree &= tryXFree && tryXFly;
            }

            if (tryXFree && !tryYFree)
            {
                return tryX;
            }
            if (tryYFree && !tryXFree)
            {
                return tryY;
            }
            if (!tryXFree && !tryYFree)
            {
                return source;
            }

            // With both slides free, the larger component wins. Example: delta (0.3, -0.1) keeps
            // the X slide; ties go to Y.
            if (Mathf.Abs(destDelta.x) > Mathf.Abs(destDelta.y))
            {
                return tryX;
            }
            else
            {
                return tryY;
            }
        }

        /// <summary>
        /// Distance to the nearest tile border on either axis. Example: (2.3, 5.9) gives min(0.3,
        /// 0.1) = 0.1.
        /// </summary>
        private float GetMinDistFromEdge(WorldPosition pos)
        {
            float dist = pos.x - Mathf.FloorToInt(pos.x);
            dist = Mathf.Min(dist, 1 - dist);

            float dist2 = pos.y - Mathf.FloorToInt(pos.y);
            dist2 = Mathf.Min(dist2, 1 - dist2);

            return Mathf.Min(dist, dist2);
        }

        /// <summary>
        /// An in-bounds unblocked tile is free. A blocked tile counts as free when the position
        /// lies within gridEdgeDistance of a border and the edge to the neighbour across it passes
        /// IsEdgeFree; X is tried before Y.
        /// </summary>
        private bool IsDestFree(WorldPosition dest, GridPosition destGrid)
        {
            if (!map.IsInBounds(destGrid))
                return false;

            if (!blockedTiles[destGrid.x, destGrid.y])
                return true;

            var destPartialX = dest.x - Mathf.FloorToInt(dest.x);
            // With gridEdgeDistance 0.2, x = 4.15 gives fraction 0.15, so -1 and neighbour column
            // 3; x = 4.9 gives +1; x = 4.5 gives 0 and no neighbour.
            var partialXDist = destPartialX <= gridEdgeDistance ? -1 : (destPartialX >= 1 - gridEdgeDistance ? 1 : 0);
            GridPosition partialXGrid = partialXDist != 0 ? new GridPosition(destGrid.x + partialXDist, destGrid.y) : null;

            var destPartialY = dest.y - Mathf.FloorToInt(dest.y);
            var partialYDist = destPartialY <= gridEdgeDistance ? -1 : (destPartialY >= 1 - gridEdgeDistance ? 1 : 0);
            GridPosition partialYGrid = partialYDist != 0 ? new GridPosition(destGrid.x, destGrid.y + partialYDist) : null;

            if (partialXGrid != null && IsEdgeFree(destGrid, partialXGrid))
            {
                return true;
            }
            if (partialYGrid != null && IsEdgeFree(destGrid, partialYGrid))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Terrain on either tile blocks the edge, and so does any map object blocking both tiles.
        /// Walls on grid1 block it only if grid2 also has a wall.
        /// </summary>
        private bool IsEdgeFree(GridPosition grid1, GridPosition grid2)
        {
            if (blockedTilesManager.IsTileBlockedTerrain(grid1.x, grid1.y, entityFilter))
                return false;
            if (blockedTilesManager.IsTileBlockedTerrain(grid2.x, grid2.y, entityFilter))
                return false;
            // A null affector list becomes an empty set, and only MapObject affectors are kept.
            var blocking1 = blockedTilesManager.GetBlockingAffectors(grid1.x, grid1.y, entityFilter)?
                .Where(x => x is MapObject)?
                .Select(x => x as MapObject)
                .ToHashSet() ?? new HashSet<MapObject>();
            var blocking2 = blockedTilesManager.GetBlockingAffectors(grid2.x, grid2.y, entityFilter)?
                .Where(x => x is MapObject)?
                .Select(x => x as MapObject)
                .ToHashSet() ?? new HashSet<MapObject>();
            if (blocking1.ContainsAny(blocking2))
                return false;

            var tryAllowDiagonallyWalls = false;
            foreach (var blocking in blocking1)
            {
                if (blocking.Type.IsWall)
                {
                    tryAllowDiagonallyWalls = true;
                    break;
                }
            }
            if (!tryAllowDiagonallyWalls)
            {
                return true;
            }
            foreach (var blocking in blocking2)
            {
                if (blocking.Type.IsWall)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
