/*
 * Spawns item loot around a point as single-item pickups and hands them to the player when the
 * player character comes within pick-up range. Each pickup's State joins the saved set when
 * created, but the pickup enters the spatial grid only after its appear animation finishes. It
 * leaves the grid when pickup starts and leaves the saved set when the pickup animation ends.
 * Saved pickups are rebuilt one frame after construction, and calls made before then are deferred
 * or skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Utils = Infrastructure.Utils;

namespace RalsaNo
{
    public class LootPickupInstance : IHasGridPosition, IHasWorldPosition
    {
        protected State state;

        public WorldPosition WorldPosition => state.pos;
        public GridPosition GridPosition { get; protected set; }
        public ItemInstance Items { get; protected set; }

        /// <summary>
        /// A moment in unscaled time before which the pickup cannot be collected.
        /// </summary>
        public float Timeout { get; set; }

        public LootPickupInstance(State state, float timeOut)
        {
            this.state = state;
            Items = new ItemInstance(state.items);
            // Computed once from the saved position, which the instance does not change.
            GridPosition = state.pos.ToGridPosition();
            Timeout = timeOut;
        }

        public State GetState()
        {
            return state;
        }

        [Serializable]
        public class State
        {
            public RalsaNo.State.ItemInstanceState items;
            public WorldPosition pos;
        }
    }

    public class LootPickupSystem
    {
        protected State state;
        protected MapInstance map;
        protected GridSpacePartitionManager<LootPickupInstance> pickups;
        protected RangeValue createSpread;
        protected float pickupRange;
        protected float pickupTimeout;

        public LootPickupSystem(State state, MapInstance map)
        {
            this.state = state;
            this.map = map;

            createSpread = GameConfig.Config.GetValue<RangeValue>("config.loot.spread");
            pickupRange = GameConfig.Config.GetValue<float>("config.loot.pick-range");
            pickupTimeout = GameConfig.Config.GetValue<float>("display.loot.pickup-timeout");
            // The grid is built a frame later. Until then pickups is null, which AddLoot and
            // Simulate check.
            Utils.RunNextFrame(() =>
            {
                pickups = new GridSpacePartitionManager<LootPickupInstance>(map.Size, 5,
                    state.pickups.Where(x => MapUtils.IsInBounds(x.pos.ToGridPosition(), map.Size))
                        .Select(x => new LootPickupInstance(x, 0)));
                foreach (var pickup in pickups.GetAllObjects())
                {
                    MapScript.DisplayedMapInstance.LootDisplayManager.ShowLootNoAnimation(pickup);
                }
            });
        }

        public void AddLoot(IReadOnlyInventory inventory, WorldPosition center)
        {
            if (pickups == null)
            {
                Utils.RunNextFrame(() => AddLoot(inventory, center));
                return;
            }

            foreach (var item in inventory)
            {
                // Each unit becomes its own pickup: a stack of 3 spawns three pickups of amount 1,
                // each with its own random offset.
                for (int i = 0; i < item.Amount; i++)
                {
                    CreateLoot(item.ItemType, 1, center, createSpread);
                }
            }
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (pickups == null)
            {
                return;
            }

            var pos = PlayerCharacter.Instance.Position;
            // Timeouts are set from Time.unscaledTime, so they are compared against that clock
            // rather than against the parameters.
            float time = UnityEngine.Time.unscaledTime;
            // ToArray copies the result because pickups are removed from the grid inside the loop.
            foreach (var pickup in pickups.GetObjectsInRange(pos, pickupRange).ToArray())
            {
                if (pickup.Timeout <= time)
                {
                    MapScript.DisplayedMapInstance.LootDisplayManager.PickupLoot(pickup, LootPickupComplete);
                    pickups.RemoveObject(pickup);
                }
            }
        }

        public void NewMapGenerated()
        {
            // Clears only the saved set; the grid is not touched here.
            state.pickups.Clear();
        }


        private void CreateLoot(ItemType item, int amount, WorldPosition center, RangeValue spread)
        {
            // Forward is rotated by a random angle around the up axis and scaled by a random
            // spread distance, which gives a point on a horizontal ring around center.
            var offset = Quaternion.AngleAxis(RandomGenerator.StaticFloat(0, 360), Vector3.up) * Vector3.forward *
                         spread.GetRandomFloat();

            var pos = center + WorldPosition.FromVector3(offset);
            CreateLootWithAnimation(item, amount, pos, center);
        }

        private void CreateLootWithAnimation(ItemType item, int amount, WorldPosition lootPos, WorldPosition source)
        {
            RalsaNo.State.ItemInstanceState items =
                new RalsaNo.State.ItemInstanceState(item.Id, amount);
            LootPickupInstance.State lootState = new LootPickupInstance.State
            {
                pos = lootPos,
                items = items,
            };

            LootPickupInstance lootInstance = new LootPickupInstance(lootState, Time.unscaledTime + pickupTimeout);
            // The state is saved right away, but the pickup joins the grid only when the appear
            // animation calls LootAppearComplete, so it cannot be collected mid-animation.
            state.pickups.Add(lootState);
            MapScript.DisplayedMapInstance.LootDisplayManager.ShowNewLoot(source, lootInstance, LootAppearComplete);
        }

        private void LootPickupComplete(LootPickupInstance loot)
        {
            // Runs after the pickup animation. The state leaves the saved set only now, after
            // Simulate has already removed the pickup from the grid.
            state.pickups.Remove(loot.GetState());
            GameUtils.GivePlayerItemsWithAutoUse(loot.Items.ItemType,loot.Items.Amount, true,loot.WorldPosition);
            AudioManager.PlayClipAtCamera("loot-pickup");
        }

        private void LootAppearComplete(LootPickupInstance loot)
        {
            pickups.AddObject(loot);
        }


        [Serializable]
        public class State
        {
            public HashSet<LootPickupInstance.State> pickups;

            public State()
            {
                pickups = new HashSet<LootPickupInstance.State>();
            }
        }
    }
}
