/*
 * Tracks what the player has equipped: general item slots grouped by category, plus two weapon
 * sets (primary and secondary) that each hold a melee and a ranged weapon. Persistent data lives
 * in State as item ids, and CacheEquipment must run first to rebuild the runtime objects from it,
 * because SlotCategories and the weapon arrays are null until then. Every equip or unequip goes
 * through ItemEquipped and ItemUnequipped, which add or remove modifiers and status effects on the
 * player unit and push weapon or armor changes onward. SwitchWeapons swaps the active set into
 * ActiveWeapons and WeaponBehaviours, and EquipWeapon and CacheEquipmentInternal call it in pairs
 * to refresh those arrays.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class PlayerEquipment
    {
        /// <summary>
        /// Category keys: the melee and ranged keys name the active weapons when passed to
        /// ItemEquipped and ItemUnequipped, and are also the old weapon slot categories that
        /// CacheEquipment migrates away.
        /// </summary>
        public const string WeaponsCategoryMelee = "wpn-melee";
        public const string WeaponsCategoryRanged = "wpn-ranged";
        public const string ArmorCategory = "armor";

        /// <summary>
        /// Indexes into ActiveWeapons, WeaponBehaviours and each two-element weapon set array.
        /// </summary>
        public const int MeleeWeaponBehaviourIndex = 0;
        public const int RangedWeaponBehaviourIndex = 1;

        [System.Serializable]
        public class State
        {
            public Dictionary<string, EquipmentSlotCategory.State> slotCategories;
            /// <summary>
            /// Item ids by weapon index, with -1 for an empty slot.
            /// </summary>
            public int[] primaryWeapons;
            public int[] secondaryWeapons;
            public bool isSecondaryActive;
        }

        private State state;
        private PlayerCharacter playerCharacter;

        public IEnumerable<EquipmentSlotCategory> EquippableSlots { get { return SlotCategories.Values; } }
        public EquipmentSlotCategory GetSlotCategory(string cat) { return SlotCategories[cat]; }

        /// <summary>
        /// Collects slot items and the weapons of both sets, active or not; the HashSet merges
        /// duplicates, so one item type equipped twice appears once.
        /// </summary>
        public HashSet<ItemType> GetEquippedItemsIncludingAllWeaponSets()
        {
            HashSet<ItemType> res = new HashSet<ItemType>();

            void DoWeapons(ItemComponentWeapon[] wpns)
            {
                foreach (var wpn in wpns)
                {
                    if (wpn != null) res.Add(wpn.ItemType);
                }
            }

            foreach (var cat in SlotCategories.Values)
            {
                foreach (var item in cat.equippedItems)
                {
                    res.Add(item);
                }
            }

            DoWeapons(PrimaryWeapons);
            DoWeapons(SecondaryWeapons);

            return res;
        }

        private Dictionary<string, EquipmentSlotCategory> SlotCategories { get; set; }

        public ItemComponentWeapon[] ActiveWeapons { get; protected set; }
        public ChargingWeaponBehaviourBase[] WeaponBehaviours { get; protected set; }

        public bool IsSecondaryActive { get { return state.isSecondaryActive; } }
        public ItemComponentWeapon[] PrimaryWeapons { get; protected set; }
        public ItemComponentWeapon[] SecondaryWeapons { get; protected set; }

        /// <summary>
        /// The key handler is registered here, but equipment data is only loaded once
        /// CacheEquipment is called.
        /// </summary>
        public PlayerEquipment(State state, PlayerCharacter playerCharacter)
        {
            this.state = state;
            this.playerCharacter = playerCharacter;
            ActiveWeapons = new ItemComponentWeapon[2];
            WeaponBehaviours = new ChargingWeaponBehaviourBase[2];

            InputManager.Instance.RegisterKeyPressed(KeyId.SwitchWeapons, SwitchWeaponsButton);
        }

        public void CacheEquipment()
        {
            // A null slotCategories means a fresh state, so defaults are built from config
            // instead.
            if (state.slotCategories != null)
            {
                // Backwards compat
                if (state.primaryWeapons == null)
                {
                    // Older saves kept weapons as slot categories: the first id of each moves into
                    // the primary set, the secondary set starts empty, and those categories are
                    // dropped so they are not cached as normal slots.
                    state.primaryWeapons = new int[2];
                    state.primaryWeapons[0] = state.slotCategories[WeaponsCategoryMelee].equippedItemIds[0];
                    state.primaryWeapons[1] = state.slotCategories[WeaponsCategoryRanged].equippedItemIds[0];
                    state.secondaryWeapons = new int[2];
                    state.secondaryWeapons[0] = -1;
                    state.secondaryWeapons[1] = -1;
                    state.slotCategories.Remove(WeaponsCategoryMelee);
                    state.slotCategories.Remove(WeaponsCategoryRanged);
                }

                CacheEquipmentInternal();
            }
            else
            {
                ResetEquipmentState();
                CacheEquipmentInternal();
            }
        }

        /// <summary>
        /// Replaces the first slot holding origItem, then the first weapon-set entry holding it,
        /// primary before secondary; only one occurrence is replaced.
        /// </summary>
        public void ReplaceItem(ItemType origItem, ItemType newItem)
        {
            // Search in categories
            foreach (var slotCategory in SlotCategories.Values)
            {
                for (int i = 0; i < slotCategory.Count; ++i)
                {
                    if (slotCategory.GetItemInSlot(i) == origItem)
                    {
                        EquipItem(newItem, slotCategory.slotType, i);
                        return;
                    }
                }
            }

            // Search in weapon sets
            bool DoWeapons(ItemComponentWeapon[] wpns, bool isPrimary)
            {
                for (int i = 0; i < wpns.Length; ++i)
                {
                    if (wpns[i] != null && wpns[i].ItemType == origItem)
                    {
                        EquipWeapon(newItem, i, isPrimary);
                        return true;
                    }
                }

                return false;
            }

            if (DoWeapons(PrimaryWeapons, true)) return;
            if (DoWeapons(SecondaryWeapons, false)) return;

            // Not there
            Infrastructure.Utils.LogException("Trying to replace an item that isn't equipped: " + origItem.Key);
        }

        /// <summary>
        /// Takes the new weapon out of the inventory and puts any old weapon at that index back; a
        /// null weapon clears the slot.
        /// </summary>
        public void EquipWeapon(ItemType weapon, int index, bool isPrimary)
        {
            if (weapon != null)
            {
                int removed = playerCharacter.Inventory.RemoveItem(weapon, 1);
                if (removed == 0)
                {
                    // The message passes the key by concatenation, so the {0} placeholder stays in
                    // the text as written.
                    Infrastructure.Utils.LogException("Trying to equip {0} but none in inventory: " + weapon.Key);
                    return;
                }
            }

            var eqWpns = isPrimary ? PrimaryWeapons : SecondaryWeapons;
            var oldItem = eqWpns[index]?.ItemType;
            if (oldItem != null)
                playerCharacter.Inventory.AddItem(oldItem, 1);

            // Switch weapons around if we are equipping in the active set
            var swap = (isPrimary != IsSecondaryActive);
            // swap is true when the target set is the active one, for example isPrimary true with
            // IsSecondaryActive false; switching away first unequips the old weapon's effects
            // before the array entry changes.
            if (swap)
                SwitchWeapons(); // Switch away from that set

            // The runtime array and the saved id array are updated together so that they stay in
            // step.
            eqWpns[index] = weapon?.TypeComponents?.GetComponentOfType<ItemComponentWeapon>();
            {
                var eqWpnsIds = isPrimary ? state.primaryWeapons : state.secondaryWeapons;
                eqWpnsIds[index] = weapon?.Id ?? -1;
            }

            if (swap)
                SwitchWeapons(); // Switch back
            else
            {
                // For the inactive set a double switch re-applies the active set, because empty
                // slots in the secondary set fall back to primary weapons, so editing the primary
                // set can change the active weapons.
                SwitchWeapons();
                SwitchWeapons();
            }
        }

        /// <summary>
        /// Order matters: the new item leaves the inventory first and is put back if the category
        /// is missing, then the old item is returned and unequipped before the slot is overwritten;
        /// a null item simply empties the slot.
        /// </summary>
        public void EquipItem(ItemType item, string slotType, int slotIndex)
        {
            var category = SlotCategories.GetOrDefault(slotType);

            if (item != null)
            {
                int removed = playerCharacter.Inventory.RemoveItem(item, 1);
                if (removed == 0)
                {
                    Infrastructure.Utils.LogException("Trying to equip {0} but none in inventory: " + item.Key);
                    return;
                }
            }

            if (category == null)
            {
                Infrastructure.Utils.LogException("Can't find slot category: " + slotType);
                if (item != null)
                {
                    playerCharacter.Inventory.AddItem(item, 1);
                }
                return;
            }

            // Unequip old
            var oldItem = category.GetItemInSlot(slotIndex);
            if (oldItem != null)
            {
                playerCharacter.Inventory.AddItem(oldItem, 1);
                ItemUnequipped(oldItem, slotType, slotIndex);
            }

            SetEquipment(item, slotType, slotIndex);
        }

        /// <summary>
        /// Each entry maps a category key to a slot count: an unknown key gets a new category with
        /// that many slots, whose State is also stored in state so it is saved, while a known key
        /// gets that many empty slots appended. The character panel is then rebuilt.
        /// </summary>
        public void AddSlots(Dictionary<string, int> slotTypes)
        {
            foreach (var slotType in slotTypes)
            {
                if (!SlotCategories.ContainsKey(slotType.Key))
                {
                    state.slotCategories[slotType.Key] = new EquipmentSlotCategory.State(slotType.Value);
                    SlotCategories[slotType.Key] = new EquipmentSlotCategory(state.slotCategories[slotType.Key], slotType.Key);
                }
                else
                {
                    SlotCategories[slotType.Key].AddEmptySlots(slotType.Value);
                }
            }

            SystemsManager.Instance.PanelManager.CharacterPanel.Initialize(playerCharacter);
        }

        public void RemoveSlots(Dictionary<string, int> slotTypes)
        {
            foreach (var slotType in slotTypes)
            {
                if (SlotCategories.ContainsKey(slotType.Key))
                {
                    var category = SlotCategories[slotType.Key];

                    // Unequip items in those slots that are being removed, remove from the back
                    for (int i = 1; i <= slotType.Value; ++i)
                    {
                        // Clears from the end: with Count 4 and 2 removed, slots 3 and 2 are
                        // emptied, returning their items to the inventory, before the category
                        // drops them.
                        int ind = category.Count - i;
                        if (category.GetItemInSlot(ind) != null)
                        {
                            EquipItem(null, slotType.Key, ind);
                        }
                    }

                    category.RemoveSlots(slotType.Value);
                }
            }

            SystemsManager.Instance.PanelManager.CharacterPanel.Initialize(playerCharacter);
        }

        /// <summary>
        /// Re-applies the armor data from the first armor slot to the unit's health component.
        /// </summary>
        public void ResetHealth()
        {
            ItemType item = SlotCategories[ArmorCategory].GetItemInSlot(0);
            SetArmor(item.TypeComponents?.GetComponentOfType<ItemComponentArmor>());
        }

        protected void ResetEquipmentState()
        {
            state.slotCategories = new Dictionary<string, EquipmentSlotCategory.State>();
            // Defaults: the primary set comes from the configured mech weapons and the secondary
            // set is empty.
            state.primaryWeapons = new int[2] { GameConfig.Config.GetValue<ItemType>("config.mech.wpn-melee").Id, GameConfig.Config.GetValue<ItemType>("config.mech.wpn-ranged").Id };
            state.secondaryWeapons = new int[2] { -1, -1 };

            Infrastructure.ConfigEntity slotConfig = GameConfig.Config.GetChild("config.mech.slots");
            foreach (string s in slotConfig.ChildNames)
            {
                var cfg = slotConfig.GetChild(s);
                int count = cfg.GetValue<int>("count");
                // Each child of the slots config gives a category with "count" slots, all filled
                // with the optional "default" item.
                state.slotCategories[s] = new EquipmentSlotCategory.State(count);
                ItemType def = cfg.GetValueOrDefault<ItemType>("default", null);
                if (def != null)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        state.slotCategories[s].equippedItemIds[i] = def.Id;
                    }
                }
            }
        }

        protected void CacheEquipmentInternal()
        {
            // Rebuilds every runtime category from its saved state and applies each slotted item's
            // effects.
            SlotCategories = state.slotCategories.ToDictionary(x => x.Key, x =>  new EquipmentSlotCategory(x.Value, x.Key));

            ItemComponentWeapon[] SetWeapons(int[] wpnIds)
            {
                return new[]
                {
                    wpnIds[0].GetByIdWithNull<ItemType>()?.TypeComponents?.GetComponentOfType<ItemComponentWeapon>(),
                    wpnIds[1].GetByIdWithNull<ItemType>()?.TypeComponents?.GetComponentOfType<ItemComponentWeapon>(),
                };
            }

            foreach (var cat in SlotCategories)
            {
                for (int i = 0; i < cat.Value.Count; ++i)
                {
                    ItemEquipped(cat.Value.GetItemInSlot(i), cat.Key, i);
                }
            }

            PrimaryWeapons = SetWeapons(state.primaryWeapons);
            SecondaryWeapons = SetWeapons(state.secondaryWeapons);

            // The two switches leave IsSecondaryActive as it was, while filling ActiveWeapons and
            // WeaponBehaviours for the current set.
            SwitchWeapons();
            SwitchWeapons();
        }

        /// <summary>
        /// Only switch if we are not in management mode
        /// </summary>
        public void SwitchWeaponsButton()
        {
            if (ManagementModeSystem.IsActive) return;

            AudioManager.PlayClipAtCamera("switch-weapons");

            SwitchWeapons();
        }

        /// <summary>
        /// Always switch
        /// </summary>
        public void SwitchWeapons()
        {
            // newSet is the set being switched to; the flag is flipped only after both weapons
            // have been replaced.
            ItemComponentWeapon[] newSet = IsSecondaryActive? PrimaryWeapons : SecondaryWeapons;

            void Set(int wpnIndex, string cat)
            {
                // Weapon effects always use slot index 0, so their modifier prefixes are the
                // category key plus "0".
                int ind = 0;
                var oldItem = ActiveWeapons[wpnIndex]?.ItemType;
                if (oldItem != null)
                    ItemUnequipped(oldItem, cat, ind);

                // An empty slot in the incoming set falls back to the primary weapon at that
                // index; if both are empty nothing is equipped there.
                var item = newSet[wpnIndex]?.ItemType ?? PrimaryWeapons[wpnIndex]?.ItemType;
                ItemEquipped(item, cat, ind);
            }

            Set(MeleeWeaponBehaviourIndex, WeaponsCategoryMelee);
            Set(RangedWeaponBehaviourIndex, WeaponsCategoryRanged);
            state.isSecondaryActive = !state.isSecondaryActive;
        }

        /// <summary>
        /// If the category is missing the item goes back to the inventory; otherwise the slot is
        /// written and the item's effects are applied.
        /// </summary>
        protected void SetEquipment(ItemType item, string slotType, int slotIndex)
        {
            var category = SlotCategories.GetOrDefault(slotType);
            if (category == null)
            {
                Infrastructure.Utils.LogException("Can't find slot category: " + slotType);
                playerCharacter.Inventory.AddItem(item, 1);
                return;
            }

            category.SetItemInSlot(item, slotIndex);

            ItemEquipped(item, slotType, slotIndex);
        }

        protected void SetWeapon(ItemComponentWeapon weapon, int weaponIndex)
        {
            if (weapon == null)
            {
                Infrastructure.Utils.LogException("Error, weapon slot item doesn't have a weapon component");
                return;
            }

            ActiveWeapons[weaponIndex] = weapon;
            // A new behaviour is created on each call, replacing the previous one at that index.
            WeaponBehaviours[weaponIndex] = ActiveWeapons[weaponIndex].CreateBehaviour(playerCharacter, weaponIndex);

            if (PlayerCharacterScript.Instance != null)
            {
                PlayerCharacterScript.Instance.SetWeapon(weaponIndex, weapon);
            }
        }

        protected void SetArmor(ItemComponentArmor armor)
        {
            if (armor == null)
            {
                Infrastructure.Utils.LogException("Error, armor slot item doesn't have an armor component");
                return;
            }

            // Only the first health component on the player unit is changed.
            var armorC = playerCharacter.PlayerUnit.GetComponentsOfType<MapEntityComponentHealth>().FirstOrDefault();
            if (armorC == null)
            {
                Infrastructure.Utils.LogException("Player character unit doesn't have a health to change");
                return;
            }

            armorC.ReplaceData(armor.ArmorConfig);
        }

        protected void ItemEquipped(ItemType item, string slotType, int slotIndex)
        {
            // If null (empty slots) then just return
            if (item == null) return;

            // Apply modifiers to parent entity
            string prefix = slotType + slotIndex;
            var effectComps = item.TypeComponents.GetComponentsOfType<ItemComponentEquipEffect>();
            foreach (var effectComp in effectComps)
            {
                if (effectComp.Modifiers != null)
                    ModifiersManager.Instance.SetModifiers(playerCharacter.PlayerUnit, effectComp.GetModifiersWithAddedPrefix(prefix));

                foreach (var seName in effectComp.StatusEffects)
                {
                    // Status effects get infinite duration, so they last until ItemUnequipped
                    // removes them by name.
                    SystemsManager.Instance.StatusEffectsSystem.AddStatusEffect(playerCharacter.PlayerUnit, float.PositiveInfinity, seName);
                }
            }

            // Equipped one weapon, probably
            if (slotType == WeaponsCategoryMelee || slotType == WeaponsCategoryRanged)
            {
                int wpnIndex = slotType == WeaponsCategoryMelee ? MeleeWeaponBehaviourIndex : RangedWeaponBehaviourIndex;
                SetWeapon(item.TypeComponents?.GetComponentOfType<ItemComponentWeapon>(), wpnIndex);
            }

            if (slotType == ArmorCategory)
            {
                SetArmor(item.TypeComponents?.GetComponentOfType<ItemComponentArmor>());
            }
        }

        protected void ItemUnequipped(ItemType item, string slotType, int slotIndex)
        {
            // Unequip modifiers
            string prefix = slotType + slotIndex;
            var effectComps = item.TypeComponents.GetComponentsOfType<ItemComponentEquipEffect>();
            foreach (var effectComp in effectComps)
            {
                if (effectComp.Modifiers != null)
                    ModifiersManager.Instance.RemoveModifiers(playerCharacter.PlayerUnit, effectComp.GetModifiersWithAddedPrefix(prefix));

                foreach (var seName in effectComp.StatusEffects)
                {
                    SystemsManager.Instance.StatusEffectsSystem.RemoveStatusEffect(playerCharacter.PlayerUnit, seName);
                }
            }
        }
    }
}
