/*
 * Shows the player's equipment: fixed primary and secondary weapon slabs, plus slabs created at
 * runtime for every non-weapon equipment slot, grouped by slot type. Initialize builds one data
 * object per slab, and each slab gets a click action that opens an item picker. The picker filters
 * by slot, and its callback equips the chosen item (or null for removal) on
 * PlayerCharacter.Instance. Update calls RefreshDisplay every frame, which rewrites each data
 * object from the current equipment and refreshes its slab. Initialize has to run before the first
 * refresh, because the refresh reads the character and the dictionaries it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq; 
using UnityEngine;
using UnityEngine.UI;

using Infrastructure;

namespace RalsaNo
{
    public class CharacterPanelScript : PanelBaseScript
    {
        [SerializeField]
        private IconTextSlabScript equippedPrefab;
        [SerializeField]
        private IconTextSlabScript[] weaponSlabs;
        [SerializeField]
        private IconTextSlabScript[] secondaryWeaponSlabs;
        [SerializeField]
        private Transform equippedParent;
        [SerializeField]
        private QuickbarPanelScript quickbarPanel;
        [SerializeField]
        private HoverFromKey alternateSetInfoIcon;

        protected PlayerCharacter playerCharacter;
        protected IconTextSlabData[] weaponData;
        protected IconTextSlabData[] secondaryWeaponData;
        /// <summary>
        /// Maps slot type to one data object per slot, with the array length equal to the
        /// category's Count at Initialize; slabScripts holds the matching slab at the same index.
        /// </summary>
        protected Dictionary<string, IconTextSlabData[]> slabDatas;
        protected Dictionary<string, IconTextSlabScript[]> slabScripts;
        protected Sprite emptySlotSprite;

        private void Update() {
            RefreshDisplay();
        }

        public void Initialize( PlayerCharacter playerCharacter ) {
            // Builds data for one weapon set in slab order and gives slab i a click action that
            // captures i and whether the set is primary, so each slab opens the picker for its own
            // slot.
            Func<IconTextSlabScript[], bool, IconTextSlabData[]> SetupWeapons = delegate ( IconTextSlabScript[] slabs, bool isPrimary ) {
                IconTextSlabData[] data = new IconTextSlabData[slabs.Length];
                for ( int i = 0; i < slabs.Length; ++i ) {
                    data[i] = new IconTextSlabData( null, "weapon" + i, null, null );
                    slabs[i].Initialize( data[i], GetWeaponActions( i, isPrimary ), null );
                }
                return data;
            };

            this.playerCharacter = playerCharacter;
            emptySlotSprite = Utils.GetSprite( "Sprites/Ui", "transparent" );
            weaponData = SetupWeapons( weaponSlabs, true );
            secondaryWeaponData = SetupWeapons( secondaryWeaponSlabs, false );
            // The quickbar panel calls LaunchQuickbarSelect with the index of the slot the player
            // clicked.
            quickbarPanel.Initialize( playerCharacter, LaunchQuickbarSelect, false );

            slabDatas = new Dictionary<string, IconTextSlabData[]>();
            slabScripts = new Dictionary<string, IconTextSlabScript[]>();
            // Destroys slabs from any earlier Initialize so that calling it again does not
            // duplicate the equipment rows.
            equippedParent.DestroyChildren();
            foreach ( EquipmentSlotCategory cat in playerCharacter.PlayerEquipment.EquippableSlots ) {
                // Weapon categories are skipped because weapons are shown through the fixed
                // weaponSlabs and secondaryWeaponSlabs arrays instead.
                if ( cat.slotType == "wpn-melee" || cat.slotType == "wpn-ranged" ) {
                    continue;
                }
                slabDatas[cat.slotType] = new IconTextSlabData[cat.Count];
                slabScripts[cat.slotType] = new IconTextSlabScript[cat.Count];
                for ( int i = 0; i < cat.Count; ++i ) {
                    slabDatas[cat.slotType][i] = new IconTextSlabData( null, cat.slotType + i, null, null );
                    IconTextSlabScript script = equippedPrefab.InstantiateChild( equippedParent );
                    slabScripts[cat.slotType][i] = script;
                    // The last argument is false only for "armor", so armor slots get a picker
                    // without a remove option while every other slot can be emptied.
                    script.Initialize( slabDatas[cat.slotType][i], GetItemActions( cat.slotType, i, cat.slotType != "armor" ), null );
                }
            }
            RefreshDisplay();
        }

        public override void Open() {
            base.Open();
            GameUtils.ActivateTutorial( "quickbar" );
        }

        protected override void RefreshDisplay() {
            // Fills slab i from wpnSet[i], so wpnSet needs at least as many entries as the slab
            // array. Empty entries show the "secondary-not-assigned" texts for both the primary
            // and the secondary set.
            Action<IconTextSlabData[], IconTextSlabScript[], ItemComponentWeapon[]> SetupWeaponData = delegate ( IconTextSlabData[] data, IconTextSlabScript[] slabs, ItemComponentWeapon[] wpnSet ) {
                for ( int i = 0; i < slabs.Length; ++i ) {
                    ItemType item = wpnSet[i]?.ItemType;
                    if ( item == null ) {
                        data[i].SetIcon( emptySlotSprite );
                        data[i].SetText( TextUtils.GetText( "windows.character.secondary-not-assigned" ) );
                        data[i].SetHover( TextUtils.GetText( "windows.character.secondary-not-assigned-hover" ) );
                        data[i].SetLevelIcon( null );
                    } else {
                        data[i].SetIcon( item.Icon );
                        data[i].SetText( item.Name );
                        data[i].SetHover( item.Hover );
                        data[i].SetLevelIcon( item?.LevelIcon );
                    }
                    slabs[i].Refresh();
                }
            };

            base.RefreshDisplay();
            SetupWeaponData( weaponData, weaponSlabs, playerCharacter.PlayerEquipment.PrimaryWeapons );
            SetupWeaponData( secondaryWeaponData, secondaryWeaponSlabs, playerCharacter.PlayerEquipment.SecondaryWeapons );

            // Walks only the slot types recorded in Initialize, and expects each category's Count
            // to still match the arrays built there.
            foreach ( string name in slabDatas.Keys ) {
                EquipmentSlotCategory cat = playerCharacter.PlayerEquipment.GetSlotCategory( name );
                for ( int i = 0; i < cat.Count; ++i ) {
                    ItemType item = cat.GetItemInSlot( i );
                    IconTextSlabData data = slabDatas[name][i];
                    IconTextSlabScript script = slabScripts[name][i];

                    // An empty slot falls back to the transparent sprite and the localized
                    // slot-type name; for example, an empty armor slot shows
                    // "character.slot-type.armor".
                    data.SetIcon( item?.Icon ?? emptySlotSprite );
                    data.SetText( item?.Name ?? TextUtils.GetText( $"character.slot-type.{name}" ) );
                    data.SetHover( item?.Hover );
                    data.SetLevelIcon( item?.LevelIcon );
                    script.Refresh();
                }
            }
            // Rebuilt every frame with the current key binding, so a rebound weapon-switch key
            // appears without reopening the panel.
            alternateSetInfoIcon.SetTexts( "", TextUtils.GetText( "windows.character.weapon-secondary-hover", KeyBindingUtils.GetKeyDisplayStr( KeyId.SwitchWeapons ) ) );
        }

        protected UnityActions GetWeaponActions( int weaponIndex, bool isPrimary ) {
            return new UnityActions() { onClick = () => LaunchWeaponSelect( weaponIndex, isPrimary ) };
        }

        protected UnityActions GetItemActions( string slotType, int slotIndex, bool allowRemove ) {
            return new UnityActions() { onClick = () => LaunchEquipSelect( slotType, slotIndex, allowRemove ) };
        }

        /// <summary>
        /// Index 0 filters for melee items and any other index for ranged ones, so slot 0 of each
        /// set is the melee slot. Only the secondary set offers removal, which passes a null
        /// ItemType to EquipWeapon.
        /// </summary>
        protected void LaunchWeaponSelect( int index, bool isPrimary ) {
            GameUtils.LaunchItemSelect(
                ( ItemType x ) => x.IsEquipableInSlot( index == 0 ? "wpn-melee" : "wpn-ranged" ),
                ( IReadOnlyItemInstance x ) => PlayerCharacter.Instance.PlayerEquipment.EquipWeapon( x?.ItemType, index, isPrimary ),
                allowRemove: !isPrimary
            );
        }

        /// <summary>
        /// Same flow as the weapon picker: the filter is the slot type, and choosing nothing passes
        /// null to EquipItem to clear that slot.
        /// </summary>
        protected void LaunchEquipSelect( string slotType, int slotIndex, bool allowRemove ) {
            GameUtils.LaunchItemSelect(
                ( ItemType x ) => x.IsEquipableInSlot( slotType ),
                ( IReadOnlyItemInstance x ) => PlayerCharacter.Instance.PlayerEquipment.EquipItem( x?.ItemType, slotType, slotIndex ),
                allowRemove
            );
        }

        /// <summary>
        /// Whatever entry is picked, including the "none" row, is wrapped by QuickbarEntry.Create
        /// and stored at the clicked quickbar index.
        /// </summary>
        protected void LaunchQuickbarSelect( int index ) {
            GameUtils.LaunchItemSelect( GetQuickbarItems().ToArray(),
                ( IIconTextSlabData x ) => PlayerCharacter.Instance.Quickbar.SetQuickbarItem( QuickbarEntry.Create( x ), index ) );
        }

        /// <summary>
        /// Returns one or two groups. The first always exists and starts with a "none" entry whose
        /// id is "~remove~", followed by inventory consumables flagged IsQuickBar. The second holds
        /// selectable, non-hidden active abilities and is added only if it has at least one.
        /// </summary>
        protected IEnumerable<ItemListWindowScript.Element> GetQuickbarItems() {
            List<ItemListWindowScript.Element> elements = new List<ItemListWindowScript.Element>();
            MyContainer<IIconTextSlabData> items = new MyContainer<IIconTextSlabData>();
            items.Add( new IconTextSlabData( Utils.GetSprite( "Sprites/Items", "item_none" ), "~remove~", "", TextUtils.GetText( "general.none" ) ) );
            foreach ( IReadOnlyItemInstance item in PlayerCharacter.Instance.Inventory.Items.Where( x => x.ItemType.TypeComponents.GetComponentOfType<ItemComponentConsumable>()?.IsQuickBar ?? false ) ) {
                items.Add( item );
            }
            elements.Add( new ItemListWindowScript.ItemsElement() { contents = items } );

            MyContainer<IIconTextSlabData> abilities = new MyContainer<IIconTextSlabData>();
            foreach ( ActiveAbilityType abilityType in TypesManager.Instance.GetAllEntities<ActiveAbilityType>() ) {
                if ( ActiveAbilitiesManager.Instance.IsAbilitySelectable( abilityType ) && !abilityType.Hidden ) {
                    abilities.Add( abilityType );
                }
            }
            if ( abilities.Count > 0 ) {
                elements.Add( new ItemListWindowScript.ItemsElement() { contents = abilities } );
            }
            return elements;
        }
    }
}
