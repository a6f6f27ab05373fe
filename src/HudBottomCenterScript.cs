/*
 * Runs the bottom-centre HUD: player health bar and text, heat bar with a blinking overheat
 * overlay, the quickbar, an inventory button and the mech status effects list. Initialize must be
 * called before Simulate. It caches the player character, connects the quickbar to UseQuickbar and
 * reads the blink period from config. It then binds the inventory button and the inventory key to
 * the same toggle, and only after that sets Instance. Simulate reads the player's health and heat
 * on every call and rewrites the bars.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo
{
    public class HudBottomCenterScript : MonoBehaviour
    {
        public static HudBottomCenterScript Instance { get; protected set; }
        [SerializeField] protected WidgetProgressBar healthBar;
        [SerializeField] protected TextMeshProUGUI healthText;
        [SerializeField] protected WidgetProgressBar heatBar;
        [SerializeField] protected CanvasGroup overheatOverlay;
        [SerializeField] protected QuickbarPanelScript quickbar;
        [SerializeField] protected ColorChangingHudButtonScript inventoryButton;
        [SerializeField] protected IconTextAutoListScript statusEffects;

        protected SystemsManager systemsManager;
        protected PlayerCharacter playerCharacter;
        protected float overheatBlinkTime;

        public void Initialize(SystemsManager systemsManager)
        {
            this.systemsManager = systemsManager;
            playerCharacter = PlayerCharacter.Instance;

            quickbar.Initialize(playerCharacter, UseQuickbar, true);

            overheatBlinkTime = GameConfig.Config.GetValue<float>("display.overheat.blink-time");

            inventoryButton.Initialize(new HudButtonData
            {
                onClick = ToggleInventory,
                sprite = Utils.GetSprite("Sprites/Buttons", "main_button_inventory"),
                hoverText = TextUtils.GetTextFromKeyAndId("hud.buttons.{0}", "inventory"),
                shortcutKey = KeyId.Inventory,
                shortcutTextOnly = true,
            });
            // The button and the key both end in ToggleInventory, so they open and close the same
            // character window.
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Inventory, Utils.GetActionIfNotControl(ToggleInventory));

            statusEffects.Initialize(systemsManager.StatusEffectsSystem.DisplayedMechEffects);
            statusEffects.ResetDisplay();

            // Assigned only after the rest of the setup has run.
            Instance = this;
        }

        public void Simulate(float deltaTime, float unscaledtime)
        {
            var health = playerCharacter.PlayerUnit.HealthComponent;
            var currentHealth = health.Health;
            var maxHealth = health.MaxHealth;
            healthBar.Value = currentHealth / maxHealth;
            // Both numbers round up, so 0.4 health reads 1 rather than 0, and 12.2 of 50 shows "13
            // / 50".
            healthText.text = $"{Mathf.CeilToInt(currentHealth)} / {Mathf.CeilToInt(maxHealth)}";

            heatBar.Value = playerCharacter.CurrentHeatPercent;
            var overheat = playerCharacter.IsOverheat;
            overheatOverlay.gameObject.SetActive(overheat);
            if (overheat)
            {
                // Triangle wave over one blink period. With a period of 1, alpha is 0 at 0 s,
                // rises to 1 at 0.5 s and falls back, e.g. 0.5 at 0.75 s. Unscaled time keeps the
                // blink at its pace when game time is slowed or paused.
                var halfHeatBlink = overheatBlinkTime / 2f;
                var blinkTime = Time.unscaledTime % overheatBlinkTime;
                overheatOverlay.alpha = 1 - Mathf.Abs(halfHeatBlink - blinkTime) / halfHeatBlink;
            }
        }

        public void Open()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        protected void UseQuickbar(int index)
        {
            var entry = playerCharacter.Quickbar.GetItem(index);

            // Empty quickbar slots are ignored.
            if (entry != null)
            {
                playerCharacter.UseQuickbar(entry);
            }
        }

        protected void ToggleInventory()
        {
            SystemsManager.Instance.PanelManager.ToggleCharacterWindow();
        }
    }
}
