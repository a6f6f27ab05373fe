/*
 * Holds the player's mech. A serializable State gathers the inventory, experience, skills,
 * equipment and quickbar state, and the constructor wraps each in its runtime manager before
 * restoring or spawning the player unit. Simulate advances by deltaTime: it syncs the position
 * from the unit, counts down cooldowns, turns toward the cursor, completes timed actions, heals,
 * decays heat and moves the aim marker. ActivateAbility may detour through StartAbilityCharging
 * until EndAbilityCharging performs the ability with the stored action info. When the unit is
 * removed, a new one is spawned and respawn costs are charged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo {
    public class PlayerCharacter {
        #region state
        [Serializable]
        public class State {
            public WorldPosition position;
            public InventoryState inventoryState;
            public MapEntityComponentRefState playerUnitRef;
            public PlayerExperience.State expState;
            public SkillsManager.State skillsState;
            public PlayerEquipment.State equipmentState;
            public PlayerQuickbar.State quickbarState;

            public State() {
                inventoryState = new InventoryState();
                expState = new PlayerExperience.State();
                skillsState = new SkillsManager.State();
                equipmentState = new PlayerEquipment.State();
                quickbarState = new PlayerQuickbar.State();
            }

            [System.Runtime.Serialization.OnDeserialized]
            void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context) {
                // For saves older than build 370, both collections first finish their own
                // deserialization so that ContainsKey and GetOrAddFunc see the loaded entries.
                // Each id in the "city-upgrade" category adds one to its inventory entry, which
                // GetOrAddFunc creates with amount 0 when it is missing, so two slots holding the
                // same id add 2. The category is then removed.
                if (SaveGameSystem.LastLoadedBuildNumber < 370) {
                    // fix to removing city upgrade equipment, if there is any in the save file
                    // add those equipment to inventory and remove the equipment category

                    equipmentState.slotCategories.OnDeserialization(equipmentState.slotCategories);
                    inventoryState.items.OnDeserialization(inventoryState.items);

                    if (equipmentState.slotCategories.ContainsKey("city-upgrade")) {
                        Debug.Log("Removing city upgrades from equipment");
                        foreach (int cityUpgradeId in equipmentState.slotCategories["city-upgrade"].equippedItemIds) {
                            // add a city upgrade instance to inventory
                            inventoryState.items.GetOrAddFunc(cityUpgradeId, () => {
                                return new ItemInstanceState(cityUpgradeId, 0);
                            }).amount += 1;
                        }
                        // unassign this category
                        equipmentState.slotCategories.Remove("city-upgrade");
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Set in the constructor; each new construction replaces it.
        /// </summary>
        public static PlayerCharacter Instance;

        /// <summary>
        /// Filled by ActivateAbility on a fresh activation and reused by StartAbilityCharging and
        /// by the post-charge activation, so the target stays where the mouse was when the ability
        /// was activated.
        /// </summary>
        public PlayerActionInfo actionInfo;
        public AbilityChargeEffect AbilityChargingEffect;

        private State state;

        private InputManager inputManager;
        private MapInstance map;

        protected float attackCooldown = 0;

        #region actions
        protected Action currentAction;
        protected float actionTimeRemaining;
        protected float totalActionTime;
        protected InteractionProgressWindowScript interactionProgressWindow;

        #endregion

        #region tutorial
        protected float lowHealthWarnPercent;
        protected float healPerSecPercent;

        #endregion

        #region overheating

        protected float heatMeter;
        protected float maxHeat;
        protected float heatClearTime;
        protected float overheatClearTime;
        /// <summary>
        /// heatNoUseTimeout is the pause after each IncreaseHeat before heat starts to decay;
        /// remainingHeatTimeout counts that pause down in Simulate.
        /// </summary>
        protected float heatNoUseTimeout;
        protected float remainingHeatTimeout;
        /// <summary>
        /// The fraction of maxHeat at or below which the overheat flag clears.
        /// </summary>
        protected float overheatEnd;

        #endregion

        protected GameObject chargingPrefab;
        protected GameObject targetChargingPrefab;

        public PlayerExperience PlayerExperience { get; protected set; }
        public SkillsManager SkillsManager { get; protected set; }
        public PlayerEquipment PlayerEquipment { get; protected set; }
        public WorldPosition Position { get { return state.position; } }
        public Inventory Inventory { get; protected set; }
        public PlayerQuickbar Quickbar { get; protected set; }
        public Unit PlayerUnit { get; private set; }
        /// <summary>
        /// Movement is slowed while an attack charges, while a slowing ability charges, or while an
        /// attack animation is still running.
        /// </summary>
        public bool IsSlowdown { get { return IsAttackCharging || IsAbilityChargingSlowdown || AttackAnimationRemaining > 0; } }
        public bool IsAttackCharging { get; set; }
        public bool IsAbilityChargingSlowdown { get; set; }
        public float AttackAnimationRemaining { get; set; }
        public bool IsPerformingAction { get { return currentAction != null; } }
        public float CurrentHeat { get; protected set; }
        /// <summary>
        /// Can exceed 1, because IncreaseHeat adds heat without capping it.
        /// </summary>
        public float CurrentHeatPercent { get { return CurrentHeat / MaxHeat; } }
        public bool IsOverheat { get; protected set; }
        public float MaxHeat { get { return maxHeat; } }
        public bool IsOnAttackCooldown { get { return attackCooldown > 0f; } }

        public PlayerCharacter(State state, InputManager inputManager, MapInstance map) {
            this.state = state;
            this.Inventory = new Inventory(this.state.inventoryState, true);
            this.inputManager = inputManager;
            this.map = map;

            this.lowHealthWarnPercent = GameConfig.Config.GetValue<float>("config.tutorial.low-health-percent");
            // healAmount is the fraction of health regained per cycle. With 2 cycles to heal it is
            // 0.5, and with 60-second cycles healPerSecPercent is 0.5 / 60 ≈ 0.0083 of max health
            // per second.
            float healAmount = 1 / GameConfig.Config.GetValue<float>("config.mech.city-cycles-to-heal");
            this.healPerSecPercent = healAmount / GameConfig.CycleTimeInSeconds;

            this.maxHeat = GameConfig.Config.GetValue<float>("config.mech.overheating.max-heat");
            this.heatClearTime = GameConfig.Config.GetValue<float>("config.mech.overheating.clear-time");
            this.overheatClearTime = GameConfig.OverheatClearTime;
            this.heatNoUseTimeout = GameConfig.HeatNoUseBeforeDrop;
            this.overheatEnd = GameConfig.Config.GetValue<float>("config.mech.overheating.overheat-end");

            // Instance is assigned before the subsystems are built, so it already points at this
            // object while they are constructed.
            Instance = this;
            this.PlayerExperience = new PlayerExperience(this.state.expState);
            this.SkillsManager = new SkillsManager(this.state.skillsState);
            this.Quickbar = new PlayerQuickbar(this.state.quickbarState);
            this.PlayerEquipment = new PlayerEquipment(this.state.equipmentState, this);
            // A saved unit reference means a loaded game: the unit is looked up on the map instead
            // of spawned, and the quickbar is initialised only after PlayerUnit is set.
            if (this.state.playerUnitRef != null) {
                SetPlayerCharacterUnit(this.map.GetObjectFromRef<Unit>(this.state.playerUnitRef), true);
                Quickbar.Init();
            } else {
                CreatePlayerCharacterUnit(true);
            }

            // things requiring PlayerUnit
            this.map.UnitsManager.onObjectRemoved += this.UnitRemoved;
        }

        /// <summary>
        /// Rebuilds the skill and equipment caches after PlayerUnit has changed.
        /// </summary>
        private void CacheWithNewUnit() {
            this.SkillsManager.CacheSkills();
            this.PlayerEquipment.CacheEquipment();
        }

        public void Simulate(float deltaTime, float unscaledTime) {
            // The position is copied from the unit first, so later steps in this tick and the
            // Position property use the unit's current center.
            state.position = this.PlayerUnit.CenterPosition;
            SystemsManager.Instance.ModifiersManager.DoUpgradePointsAdding(SkillsManager);

            // cooldowns
            if (attackCooldown > 0f) {
                attackCooldown -= deltaTime;
            }
            Quickbar.Simulate(deltaTime, unscaledTime);

            // rotate player towards cursor
            if (Cursor.lockState != CursorLockMode.Locked || CameraScript.Instance.IsThird) {
                WorldPosition mousePos = inputManager.GetMapMousePositionWithOffset(0.5f);
                var toMousePosition = mousePos - state.position;

                if (this.AttackAnimationRemaining > 0) {
                    this.AttackAnimationRemaining -= deltaTime;
                } else {
                    PlayerCharacterScript.Instance.SetAttackingMode(false);
                }

                PlayerCharacterScript.Instance.FaceTarget(toMousePosition, deltaTime);
            }

            // characters actions (repair and such)
            if (currentAction != null) {
                actionTimeRemaining -= deltaTime;
                // Progress rises from 0 to 1. With a time of 4, after 1 second it is 1 - 3/4 =
                // 0.25.
                interactionProgressWindow?.SetProgress(1 - actionTimeRemaining / totalActionTime);
                if (actionTimeRemaining <= 0) {
                    // The action runs once when the time reaches zero; CancelAction then clears it
                    // and closes the progress window.
                    currentAction();
                    CancelAction();
                }
            }

            #region tutorial
            MapEntityComponentHealth health = this.PlayerUnit.HealthComponent;
            if (health.HealthPercent <= this.lowHealthWarnPercent) {
                GameUtils.ActivateTutorial("low-health");
            }

            // On a city tile, health is restored at the base rate. Elsewhere, ApplyModifiers on a
            // base of 1, minus 1, leaves only the "self-repair" bonus: 1.25 gives 0.25, which
            // heals at a quarter of the city rate. No bonus means no healing.
            if (map.CityAreaManager.IsCityTile(Position.ToGridPosition())) {
                health.ChangeHealthPercent(this.healPerSecPercent * deltaTime);
            } else {
                float modifiersRepair = StatModifiersManager.Instance.ApplyModifiers(1,
                    this.PlayerUnit, "self-repair", this.PlayerUnit.MapEntityType.ModifierSpecifiers) - 1;
                if (modifiersRepair > 0) {
                    health.ChangeHealthPercent(this.healPerSecPercent * modifiersRepair * deltaTime);
                }
            }

            #endregion

            #region overheating
            // Heat decays only after the no-use timeout has run out, at MaxHeat / clearTime per
            // second, using overheatClearTime while overheated. With max 100 and a clear time of
            // 5, heat drops by 20 per second.
            this.remainingHeatTimeout -= deltaTime;
            if (this.remainingHeatTimeout <= 0) {
                float clearTime = IsOverheat ? overheatClearTime : heatClearTime;
                CurrentHeat -= (1 / clearTime) * deltaTime * MaxHeat;
            }
            // Overheat ends when heat falls to overheatEnd × maxHeat, which is 30 for 0.3 and 100.
            // The same branch clamps heat at zero.
            if (CurrentHeat <= overheatEnd * maxHeat) {
                IsOverheat = false;
                CurrentHeat = Mathf.Max(0, CurrentHeat);
            }
            #endregion
            SimulateTargetMarker();
        }

        /// <summary>
        /// Updates the stored position and moves the unit, if there is one, so the two agree before
        /// the next Simulate.
        /// </summary>
        public void SetPosition(WorldPosition pos) {
            this.state.position = pos;
            PlayerUnit?.SetPosition(pos);
        }

        public void UseQuickbar(QuickbarEntry item) {
            Quickbar.UseQuickbar(item, this);
        }

        /// <summary>
        /// The callback runs from Simulate after time seconds, unless CancelAction is called first.
        /// </summary>
        public void StartAction(Action action, float time, string title) {
            actionTimeRemaining = totalActionTime = time;
            currentAction = action;
            interactionProgressWindow = SystemsManager.Instance.PanelManager.OpenInteractionProgressWindow(title);
        }

        public void CancelAction() {
            currentAction = null;
            interactionProgressWindow?.Close();
            interactionProgressWindow = null;
        }

        /// <summary>
        /// Returns 1 when the item is equipped in any weapon set and 0 otherwise; unlike
        /// IsEquipped, it does not check the quickbar.
        /// </summary>
        public int GetOneIfEquipped(ItemType item) {
            if (!this.PlayerEquipment.GetEquippedItemsIncludingAllWeaponSets().Contains(item))
                return 0;
            return 1;
        }

        public bool IsEquipped(ItemType item) {
            return PlayerEquipment.GetEquippedItemsIncludingAllWeaponSets().Contains(item)
                || Quickbar.IsEquipped(item);
        }

        /// <summary>
        /// Uses the same search as initial spawning and places the player at the center of the
        /// nearest unblocked tile.
        /// </summary>
        public void MoveBackToStartPoint() {
            SetPosition(GetPlayerStartPos().ToWorldCenter());
        }       

        /// <summary>
        /// Non-positive amounts are ignored, so they neither lower heat nor restart the decay
        /// timeout. Going above MaxHeat sets overheat, and every accepted call restarts the timeout
        /// that delays decay.
        /// </summary>
        public void IncreaseHeat(float amount) {
            if (amount <= 0)
                return;

            CurrentHeat += amount;

            if (CurrentHeat > MaxHeat) {
                IsOverheat = true;
            }

            remainingHeatTimeout = heatNoUseTimeout;
        }

        public void SetAttackCooldown(float cooldown) {
            this.attackCooldown = cooldown;
        }

        public void GetQuickbarCooldown(int slot, out float val, out float normalized) {
            Quickbar.GetQuickbarCooldown(slot, out val, out normalized);
        }

        #region charging ability

        /// <summary>
        /// Needs actionInfo to be set, as ActivateAbility does, because the target effect is placed
        /// at the captured mouse position, at that tile's floor height. The own effect follows the
        /// unit as a child, the target effect has no parent, and the sound loops for ChargeTime at
        /// the unit's position.
        /// </summary>
        public void StartAbilityCharging(AbilityChargeEffect charge) {
            AbilityChargingEffect = charge;
            if (charge.IsSlowCharacter) {
                IsAbilityChargingSlowdown = true;
            }
            if (!string.IsNullOrEmpty(charge.EffectPrefab)) {
                // we need to remove the previous instance first in case the user activates the ability again
                if (chargingPrefab != null) {
                    UnityEngine.GameObject.Destroy(chargingPrefab);
                }
                var prefab = ResourceLoader<GameObject>.GetResource("Prefabs/Effects", charge.EffectPrefab);
                var mapScript = GameUtils.GetMapEntityScript(this.PlayerUnit);
                chargingPrefab = Utils.InstantiateChild(prefab, mapScript.MonoBehaviour.transform);
            }
            if (!string.IsNullOrEmpty(charge.TargetEffectPrefab)) {
                // we need to remove the previous instance first in case the user activates the ability again
                if (targetChargingPrefab != null) {
                    UnityEngine.GameObject.Destroy(targetChargingPrefab);
                }
                var prefab = ResourceLoader<GameObject>.GetResource("Prefabs/Effects", charge.TargetEffectPrefab);
                targetChargingPrefab = Utils.InstantiateChild(prefab, null);

                targetChargingPrefab.transform.position = actionInfo.mousePositionWhenActivated.ToVector3(map.FloorHeightManager.GetHeight(actionInfo.mousePositionWhenActivated.ToGridPosition()));
            }
            if (!string.IsNullOrEmpty(charge.ChargeSound)) {
                AudioManager.Instance.PlayClipLoop(charge.ChargeSound, null, charge.ChargeTime, this.PlayerUnit.CenterPosition, false);
            }
        }

        /// <summary>
        /// Removes both effects, then performs the stored ability with afterCharging true, which
        /// skips the cooldown and reuses actionInfo. AbilityChargingEffect must still be set when
        /// this runs.
        /// </summary>
        public void EndAbilityCharging() {
            if (chargingPrefab != null) {
                UnityEngine.GameObject.Destroy(chargingPrefab);
            }
            if (targetChargingPrefab != null) {
                UnityEngine.GameObject.Destroy(targetChargingPrefab);
            }
            ActivateAbility(AbilityChargingEffect.Ability, true);
            IsAbilityChargingSlowdown = false;
            AbilityChargingEffect = null;
        }

        /// <summary>
        /// With afterCharging false, this is a fresh activation: it captures the mouse position and
        /// starts the cooldown, then either begins charging or performs the ability at once. With
        /// true, it performs immediately using the saved info.
        /// </summary>
        public void ActivateAbility(ActiveAbilityType ability, bool afterCharging) {
            if (!afterCharging) {
                actionInfo = CreateActionInfo();
                ActiveAbilitiesManager.Instance.SetOnCooldown(ability);
            }
            // check if the ability has a charge effect (we are also checking if this call was made after charging to avoid a loop of doom)
            if (!afterCharging && ability.ChargeEffect != null) {
                StartAbilityCharging(ability.ChargeEffect);
                return;
            }
            ability.Action.PerformAction(this, actionInfo);
        }

        #endregion

        #region private helpers

        protected PlayerActionInfo CreateActionInfo() {
            return new PlayerActionInfo() {
                mousePositionWhenActivated = SystemsManager.Instance.InputManager.GetMapMousePosition()
            };
        }

        /// <summary>
        /// The unit reference and position are written into State so that loading restores the same
        /// unit. Subscribers are notified before the caches are rebuilt.
        /// </summary>
        protected void SetPlayerCharacterUnit(Unit unit, bool cache) {
            this.PlayerUnit = unit;
            this.state.playerUnitRef = unit.GetObjectRef();
            this.state.position = this.PlayerUnit.CenterPosition;

            PubsubManager.Instance.DispatchPlayerUnitSet(unit);

            if (cache) {
                CacheWithNewUnit();
            }
        }

        /// <summary>
        /// Only removal of the player's own unit triggers a respawn. The replacement is created
        /// without caching so ReplaceEntity can move the old unit's modifiers first;
        /// CacheWithNewUnit runs after that.
        /// </summary>
        protected void UnitRemoved(Unit unit) {
            if (unit == this.PlayerUnit) {
                CreatePlayerCharacterUnit(false);
                ModifiersManager.Instance.ReplaceEntity(unit, this.PlayerUnit);
                CacheWithNewUnit();

                // going through inventory to preserve over limit items
                Inventory toSpend = new Inventory(new InventoryState(), (Func<ItemInstance, string>)null);
                // The cost is the base plus the per-level cost times the skill level; with a base
                // of 100 and 20 per level at level 5, it is 200 funds. The funds go into a
                // temporary inventory that is charged through RemoveSharedCosts.
                int moneyCost = GameConfig.Config.GetValue<int>("config.mech.respawn.base-cost")
                    + GameConfig.Config.GetValue<int>("config.mech.respawn.cost-per-level") * this.SkillsManager.Level;
                toSpend.AddItem(TypesManager.GetByKeyWithNull<ItemType>("funds"), moneyCost);

                // Respawning also sets health to the configured fraction and advances threat time
                // by the configured number of cycles.
                this.PlayerUnit.HealthComponent.SetHealthPercent(GameConfig.Config.GetValue<float>("config.mech.respawn.health"));
                SystemsManager.Instance.TimeManager.AdvanceThreatTime(GameConfig.CycleTimeInSeconds * GameConfig.Config.GetValue<float>("config.mech.respawn.attack-meter"));
                GameUtils.RemoveSharedCosts(toSpend, true);

                // show popup
                PopupMessageSystem.Instance.ShowPopup(TextUtils.GetText("events.mechdestroyed.title"),
                    new TextWithVideoOrImage(TextUtils.FormatHighlight(TextUtils.GetText("events.mechdestroyed.text", moneyCost), "#85E29B")));
                PubsubManager.InstanceWithoutCreate?.DispatchPlayerUnitDestroyed();
                AudioManager.PlayClipAtCamera("mech-destroyed");
                AnalyticsManager.LogGenericEvent("Milestone:MechDead");
            }
        }

        protected void CreatePlayerCharacterUnit(bool cache) {
            GridPosition startPos = GetPlayerStartPos();
            UnitType type = TypesManager.GetByKeyWithNull<UnitType>("player-character");
            var playerUnitState = type.CreateUnitState(startPos.ToWorldCenter());
            SetPlayerCharacterUnit(this.map.AddUnit(playerUnitState), cache);
        }

        /// <summary>
        /// Searches with four-way moves from the point two tiles lower in y than the map center,
        /// such as (32, 30) on a 64×64 map, for the nearest tile not blocked for the "block-player"
        /// filter.
        /// </summary>
        protected GridPosition GetPlayerStartPos() {
            EntityFilterType typePlayer = TypesManager.Instance.GetByKey<EntityFilterType>("block-player");

            var blockMap = map.BlockedTilesManager.GetOrCreateBlockerMap(typePlayer).blockedTiles;
            var mSearcher = new MapSearcher(map.Size);
            mSearcher.SetAllowDiagonal(false);
            mSearcher.SetValidFunc((x, y) => !blockMap[x, y]);
            return mSearcher.GetClosestValidNeighbor(new GridPosition(map.Size.x / 2, map.Size.y / 2 - 2));
        }
        #endregion

        private MapEntity prevTarget;
        private GameObject targetMarker;
        /// <summary>
        /// Shows the aim marker on the nearest attackable entity along the facing ray, and only
        /// while the aiming marker setting is on. The marker is created hidden on first use and
        /// reused afterwards.
        /// </summary>
        protected void SimulateTargetMarker() {
            if (!SettingsWindowScript.IsAimingMarker) {
                return;
            }
            if (targetMarker == null) {
                targetMarker = Utils.InstantiateChild(ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "TargetMarkerPrefab"));
                targetMarker.SetActive(false);
            }
            var playerPos = this.PlayerUnit.WorldPosition;
            ItemComponentWeapon weapon = PlayerEquipment.WeaponBehaviours[PlayerEquipment.RangedWeaponBehaviourIndex].Weapon;
            // The ray length is the ranged weapon's range plus one.
            float maxRange = weapon.Range + 1;

            // entity on level taged attackable

            var forward = PlayerCharacterScript.Instance.attackFacingTransform.forward;
            // Candidates are hit entities that are attackable with at least one of the weapon's
            // attack tags; the one nearest the player is chosen.
            MapEntity target = Physics.RaycastAll(new Ray(this.PlayerUnit.WorldPosition.ToVector3(0.5f), forward), maxRange, -5, QueryTriggerInteraction.Ignore)
                .Select(x => {
                    return x.collider.gameObject.GetComponent<MapEntityScript>()?.MapEntity?.ThisMapEntity;
                })
                .Where(x => x != null && x.Attackable != null && x.Attackable.IsAttackableAnyTag(weapon.AttackTags))
                .OrderBy(x => MapUtils.GetDistanceSquared(x.WorldPosition, playerPos))
                .FirstOrDefault();

            // Nothing changes while the target stays the same, including while there is none.
            if (this.prevTarget == target) {
                return;
            }

            // The marker is hidden and detached from the old target before being parented under
            // the new one at local zero. With no new target, it stays hidden.
            if (this.prevTarget != null) {
                this.targetMarker.SetActive(false);
                this.targetMarker.transform.SetParent(null);
                prevTarget = null;
            }
            if (target != null) {
                this.targetMarker.SetActive(true);
                this.targetMarker.transform.SetParent(GameUtils.GetMapEntityGameobj(target).transform);
                this.targetMarker.transform.localPosition = Vector3.zero;
                prevTarget = target;
            }
        }
    }
}
