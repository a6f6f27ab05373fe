/*
 * Shows the fuel a launcher needs for takeoff and its carry capacity. Initialize builds a one-item
 * Inventory holding the launch cost in fuel. It then attaches a CostsContainer component that
 * pairs this inventory with the shared inventory, and hands that container to the cost list. Both
 * values are computed once there; nothing in this class refreshes them.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class UiWidgetLaunchCityScript : UiWidgetBase
    {
        [SerializeField] protected IconTextAutoListScript launchCosts;
        [SerializeField] protected TextMeshProUGUI weightText;

        protected MapObjectComponentLauncher launcher;
        protected CostsContainer costsAdapter;
        protected TakeoffManager takeoffManager;
        protected ItemType currentItem;
        
        /// <summary>
        /// Creates a scene instance for the widget and initializes it with the given component.
        /// </summary>
        public static UiWidgetLaunchCityScript Create(MapObjectComponentLauncher launcher)
        {
            var result = Instantiate(ResourceLoader<UiWidgetLaunchCityScript>.GetResource(
                                         "Prefabs/UiWidgets", "SelectedWidgetLaunchCity"));
            result.Initialize(launcher);
            
            return result;
        }

        // Use this for initialization
        public void Initialize(MapObjectComponentLauncher launcher)
        {
            this.launcher = launcher;
            takeoffManager = launcher.Map.TakeoffManager;
            var costsInventory = new Inventory();
            costsInventory.AddItem(TypesManager.GetByKeyWithNull<ItemType>("fuel"), takeoffManager.GetLaunchCosts(launcher));
            costsAdapter = gameObject.AddComponent<CostsContainer>();
            costsAdapter.Initialize(costsInventory, GameUtils.SharedInventory);
            launchCosts.Initialize(costsAdapter);
            launchCosts.ResetDisplay();
            // The "0.#" format keeps at most one decimal: 12.34 becomes "12.3" and 12.0 becomes
            // "12".
            weightText.text = TextUtils.GetText("widgets.launch.weight",
                                                takeoffManager.GetCarryCapacity(launcher).ToString("0.#"));
        }
    }
}
