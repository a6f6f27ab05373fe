/*
 * Edits which items a rail splitter sends in each direction, using three add/remove lists bound to
 * direction indices. Each list can also toggle a catch-all extra. The choosable items are all item
 * types that are not global and can be carted, and every change is written straight to the
 * splitter.
 */
using Infrastructure;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetSplitterScript : UiWidgetBase
    {
        [SerializeField]
        protected WidgetItemAddRemove forwardList;
        [SerializeField]
        protected WidgetItemAddRemove rightList;
        [SerializeField]
        protected WidgetItemAddRemove leftList;

        private MapObjectComponentRailSplitter splitter;

        /// <summary>
        /// A single slab instance serves as the catch-all entry in all three lists; its key string
        /// is matched in the extras callback.
        /// </summary>
        private IIconTextSlabData catchAllExtra;


        public static UiWidgetSplitterScript Create(MapObjectComponentRailSplitter splitter)
        {
            var obj = UnityEngine.Object.Instantiate(ResourceLoader<UiWidgetSplitterScript>.GetResource("Prefabs/UiWidgets", "SelectedWidgetSplitter"));
            obj.Initialize(splitter);
            return obj;
        }

        public void Initialize(MapObjectComponentRailSplitter splitter)
        {
            this.Unregister();
            this.splitter = splitter;

            this.catchAllExtra = new IconTextSlabData(Utils.GetSprite("Sprites/Items", "item_all"), "~catch-all~", "", TextUtils.GetText("widgets.splitter.catch-all"));

            // Each list is bound to the index passed here; index 2 gets no list in this widget.
            SetupDirectionList(forwardList, 0);
            SetupDirectionList(rightList, 1);
            SetupDirectionList(leftList, 3);

            Register();
        }

        protected void SetupDirectionList(WidgetItemAddRemove list, int direction)
        {
            // Keeps the picker open, so several items can be toggled in one visit.
            list.closeAfterSelectingAnItem = false;
            list.Initialize(splitter.GetAllowedItems(direction), () => TypesManager.Instance.GetAllEntities<ItemType>().Where(x => !x.IsGlobal && x.CanCart), (item, allow) =>
            {
                splitter.SetAllowedItem(item, direction, allow);
            });
            // The catch-all entry is listed as active while set and as possible while unset, so it
            // always appears in exactly one of the two lists.
            list.SetActiveExtras(() =>
            {
                if (splitter.IsCatchAll(direction))
                {
                    return Utils.MakeArray(catchAllExtra);
                }
                return new IIconTextSlabData[0];
            });
            list.SetPossibleExtras(() =>
            {
                if (!splitter.IsCatchAll(direction))
                {
                    return Utils.MakeArray(catchAllExtra);
                }
                return new IIconTextSlabData[0];
            }, (extraKey, allow) =>
            {
                // Only the catch-all key is acted on; any other extra key is ignored.
                if (extraKey == "~catch-all~")
                {
                    splitter.SetCatchAll(direction, allow);
                }
            });
        }
    }
}
