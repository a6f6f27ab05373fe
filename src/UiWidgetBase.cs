using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Base class for widgets. Adds some helper functions.
    /// Its like a <see cref="CoreComponentScript"/> but for GUI components instead.
    /// Assumes a prefab has been created for it in /Prefabs/UiWidgets.
    /// Child classes should have a static method called "Create" to to create it via... Instantiate, and Initialize.
    /// </summary>
    public class UiWidgetBase : MonoBehaviour
    {
        /// <summary>
        /// Register and Unregister run on every enable and disable, and subclasses also call them
        /// from Initialize. Overrides must handle repeated calls.
        /// </summary>
        protected void OnEnable() => Register();

        protected void OnDisable() => Unregister();

        /// <summary>
        /// Mapobject was selected. Start checking if needed.
        /// </summary>
        protected virtual void Register()
        {
        }

        /// <summary>
        /// Mapobject was unselected. Stop checking if needed.
        /// </summary>
        protected virtual void Unregister()
        {
        }
        
        protected UnityActions GetItemSendActions(ItemType item, System.Func<ItemType, int, int> sendFunc)
        {
            return new UnityActions
            {
        		onClick = () => ItemClicked(item, sendFunc),
            };
        }
        
        /// <summary>
        /// An item without an item type gets no actions. The error is logged, and the caller
        /// receives null.
        /// </summary>
        protected UnityActions GetItemSendActions(IIconTextSlabData item, System.Func<ItemType, int, int> sendFunc)
        {
            if (item is IHasItemType itemWithType)
                return GetItemSendActions(itemWithType.ItemType, sendFunc);
            
            Utils.LogException($"Not a {nameof(IHasItemType)} item but a {item.GetType()}");
            return null;
        }

        protected void ItemClicked(ItemType item, System.Func<ItemType, int, int> sendFunc)
        {
            // Global items are never handed out by clicking.
            if (item.IsGlobal)
                return;
            
            float maxDistance = GameConfig.Config.GetValue<float>("config.max-item-transfer-distance");
            // Squared distances avoid a square root. Example: a limit of 5 is compared against 25.
            if (SystemsManager.Instance.PanelManager.SelectedObjectPanel.SelectedObject.GetDistanceSquared(PlayerCharacter.Instance.PlayerUnit.WorldPosition) >
                maxDistance * maxDistance)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.interact-only"),
                                                    "error");
                return;
            }
            
            // The base class allows 0. Subclasses must override GetMaxSendAmount to hand out
            // anything.
            var amount = GameUtils.GetTransferAmount(GetMaxSendAmount(item));
            // The player receives only what sendFunc reports as sent, which can be less than
            // requested.
            var result = sendFunc(item, amount);
            PlayerCharacter.Instance.Inventory.AddItem(item, result);
        }
        
        /// <summary>
        /// How much this object can send to the player at max, for the given item.
        /// </summary>
        protected virtual int GetMaxSendAmount(ItemType itemType) => 0;
    }
}
