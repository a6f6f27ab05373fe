/*
 * Shows an inventory list in a window and adds an optional scrap mode in which clicking an item
 * scraps it. Initialize binds the list to its contents and sets up the toggle button, and
 * SetActions supplies the normal click actions. Entering scrap mode filters the list to items with
 * a scrap value, saves the normal actions and swaps in scrap clicks and scrap-value hovers;
 * leaving restores the saved actions and clears the filter and hover overrides. Open always hides
 * the toggle button and leaves scrap mode, so EnableScrapButton has to be called after each Open
 * to offer it.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.Events;

namespace RalsaNo
{
    public class HudStorageAreaScript : WindowPanelBaseScript, ITwoWindowsContent
    {
        [SerializeField]
        protected IconTextAutoListScript itemsList;
        [SerializeField]
        protected TextButtonSlabScript scrapModeButton;

        private bool isScrapMode;
        private TextSlabContent slabButtonData;
        /// <summary>
        /// Holds the list's normal actions while scrap mode replaces them; DisableScrapMode puts
        /// them back.
        /// </summary>
        private Func<IIconTextSlabData, UnityActions> actionGetter;

        public override void Open()
        {
            base.Open();
            if (scrapModeButton != null)
            {
                scrapModeButton.gameObject.SetActive(false);
            }
            // Does nothing when scrap mode is already off.
            DisableScrapMode();
        }

        protected override void RefreshDisplay()
        {
            itemsList.ResetDisplay();
            base.RefreshDisplay();
        }

        public void Initialize(IContainer<IIconTextSlabData> contents)
        {
            // The window title is set only when a window base exists.
            if (windowBase != null)
            {
                Initialize(TextUtils.GetText("general.inventory"));
            }
            itemsList.Initialize(contents);
            itemsList.Sort = GameConfig.GetAutoListItemSorting;
            if (scrapModeButton != null)
            {
                slabButtonData = new TextSlabContent(TextUtils.GetText("windows.character.enable-scrap"), null, "scrap");
                scrapModeButton.Initialize(slabButtonData, UnityActions.CreateLeftClick(ToggleScrapMode));
            }
        }

        /// <summary>
        /// If called during scrap mode, this getter is replaced by the saved one when scrap mode
        /// ends.
        /// </summary>
        public void SetActions(Func<IIconTextSlabData, UnityActions> actionsGetter)
        {
            itemsList.getActions = actionsGetter;
        }

        /// <summary>
        /// Requires scrapModeButton to be assigned.
        /// </summary>
        public void EnableScrapButton()
        {
            scrapModeButton.gameObject.SetActive(true);
        }

        private void EnableScrapMode()
        {
            // The guard stops a second call from saving the scrap actions over the normal ones in
            // actionGetter.
            if (isScrapMode)
            {
                return;
            }
            isScrapMode = true;
            itemsList.shouldShow = ((x) =>
            {
                // Entries that are not items, or items with no scrap value, are filtered out.
                var value = ((x as IReadOnlyItemInstance)?.ItemType);
                return value != null && ScrapManager.Instance.GetScrapValue(value) != null;
            });
            actionGetter = itemsList.getActions;
            itemsList.getActions = (x =>
            {
                return UnityActions.CreateLeftClick(() => ScrapItem(x));
            });
            // The list is reset after the filter and actions change so it rebuilds with them.
            itemsList.ResetDisplay();
            itemsList.OverrideHovers((x =>
            {
                var itemType = (x as IReadOnlyItemInstance)?.ItemType;
                if (itemType == null)
                {
                    Utils.LogException("HudStorageAreaScript has an element that is not an item but a : " + x.GetType().Name);
                    return null;
                }
                List<DisplayBuilderWidgetData> hoverData = new List<DisplayBuilderWidgetData>();
                var scrap = ScrapManager.Instance.GetScrapValue(itemType);
                hoverData.AddTitle(itemType.Name);
                if (scrap == null || scrap.IsEmpty)
                {
                    hoverData.AddText(TextUtils.GetText("windows.character.no-scrap-hover"));
                }
                else
                {
                    hoverData.AddText(TextUtils.GetText("windows.character.scrap-value-hover"));
                    hoverData.AddItemList(scrap);
                }
                return () => hoverData;
            }));
            if (scrapModeButton != null)
            {
                slabButtonData.TextSlabText = TextUtils.GetText("windows.character.end-scrap");
                scrapModeButton.Initialize(slabButtonData, UnityActions.CreateLeftClick(ToggleScrapMode));
            }
        }

        private void ScrapItem(IIconTextSlabData data)
        {
            var itemType = (data as IReadOnlyItemInstance).ItemType;
            // Amount comes from the player's held count through GetTransferAmount, and the yield
            // is multiplied by it; e.g. a yield of 2 units with an amount of 5 gives 10.
            var amount = GameUtils.GetTransferAmount(GameUtils.GetPlayerItemAmount(itemType));
            var produced = ScrapManager.Instance.GetScrapValue(itemType).MakeCopy();
            if (produced == null)
            {
                produced = new Inventory();
            }
            produced.Multiply(amount, null);
            // The items are removed before the yield is given, so a failed removal logs and grants
            // nothing.
            if (!GameUtils.RemovePlayerCosts(itemType, amount, false))
            {
                Utils.LogException("Can't remove item from player inventory: " + itemType.Key + " x " + amount);
                return;
            }
            GameUtils.GivePlayerItems(produced, true);
            AudioManager.PlayClipAtCamera("scrap-ruins");
        }

        private void DisableScrapMode()
        {
            if (!isScrapMode)
            {
                return;
            }
            isScrapMode = false;
            // Clearing the filter shows all entries again.
            itemsList.shouldShow = null;
            itemsList.getActions = actionGetter;
            itemsList.ResetDisplay();
            itemsList.OverrideHovers(null);
            if (scrapModeButton != null)
            {
                slabButtonData.TextSlabText = TextUtils.GetText("windows.character.enable-scrap");
                scrapModeButton.Initialize(slabButtonData, UnityActions.CreateLeftClick(ToggleScrapMode));
            }
        }

        private void ToggleScrapMode()
        {
            if (isScrapMode)
            {
                DisableScrapMode();
            }
            else
            {
                EnableScrapMode();
            }
        }
    }
}
