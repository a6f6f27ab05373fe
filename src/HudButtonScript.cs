/*
 * A HUD button driven by a HudButtonData. Initialize swaps in new data, rebuilds the shortcut
 * label, registers the key shortcut, reapplies the icon, click handler and overlay, and
 * re-registers the button with HudButtonHighlightSystem. Hover shows text or built content through
 * PanelManagerScript, and hoverActive records that this button opened a hover so OnDisable can
 * close it. A shortcut is either a KeyId registered with InputManager, which is remembered in
 * registeredShortcut for later removal, or a digit key polled in Update. Key-binding changes
 * arrive through PubsubManager and rebuild the label.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace RalsaNo
{
	public class HudButtonScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public Image sprite;
		[SerializeField] protected Button button;
		[SerializeField] protected Image selectedImage;
		[SerializeField] protected string hoverKey;
		[Header("Optional")]
		[SerializeField] protected Image onTopImage;
		[SerializeField] protected TextMeshProUGUI shortcutTextObj;
		[SerializeField] protected Sprite highlightImage;

		/// <summary>
		/// -1 means no digit shortcut. RefreshShortcut sets it from shortcutAlphaNumeric, and
		/// Update polls it.
		/// </summary>
		public int numberShortcut = -1;

		protected HudButtonData buttonData;
		protected bool hoverActive;
		/// <summary>
		/// Holds the key actually registered with InputManager. UnregisterShortcut removes that key
		/// even if buttonData.shortcutKey has since been changed by other code.
		/// </summary>
		protected KeyId registeredShortcut;
		protected WidgetBadgeScript badge;

		public HudButtonData Data { get { return buttonData; } }
		public Sprite HighlightImage { get { return highlightImage; } }
		protected string HoverText
		{
			get
			{
				// Text from the data wins over the localized hoverKey. An empty result means the
				// button shows no text hover.
				if (!string.IsNullOrEmpty(buttonData?.hoverText)) return buttonData.hoverText;
				if (!string.IsNullOrEmpty(hoverKey)) return TextUtils.GetText(hoverKey);
				return "";
			}
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			if (buttonData?.onHover != null)
			{
				buttonData.onHover.Invoke(true);
				hoverActive = true;
			}
			// A content getter takes priority over plain text. The onHover callback fires on its
			// own, whichever of these applies.
			if (buttonData?.complexHoverGetter != null)
			{
				PanelManagerScript.ShowHover(buttonData.complexHoverGetter());
				hoverActive = true;
			}
			else if (!string.IsNullOrEmpty(HoverText))
			{
				PanelManagerScript.ShowHover(HoverText);
				hoverActive = true;
			}
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			// Runs on every exit, even when no hover was opened on enter.
			buttonData?.onHover?.Invoke(false);
			PanelManagerScript.CloseHover();
			hoverActive = false;
		}

		protected virtual void OnDisable()
		{
			// Closes the hover only if this button opened it, so disabling a button does not close
			// a hover shown by another element.
			if (hoverActive)
			{
				PanelManagerScript.CloseHover();
				hoverActive = false;
			}

			// With shortcutWhenDisabled set, the key stays registered while the object is
			// inactive. OnEnable registers again anyway, and RegisterShortcut unregisters first,
			// so the key is not added twice.
			if (buttonData != null && buttonData.shortcutWhenDisabled == false)
			{
				UnregisterShortcut();
			}
		}

		protected virtual void OnEnable()
		{
			RegisterShortcut();
		}

		protected virtual void OnDestroy()
		{
			if (!string.IsNullOrEmpty(Data?.highlightId))
				HudButtonHighlightSystem.Instance.ButtonRemoved(Data.highlightId, this);

			UnregisterShortcut();
		}

		private void Update()
		{
			// Example: numberShortcut 3 parses the KeyCode named "Alpha3". shortcutTextOnly shows
			// the label without acting on the key.
			if (buttonData == null || numberShortcut < 0 || buttonData.shortcutTextOnly) return;
			if (InputManager.Instance.IsUnityKeyDown((KeyCode)System.Enum.Parse(typeof(KeyCode), "Alpha" + numberShortcut), true))
				buttonData.onClick?.Invoke();
		}

		public void Initialize(HudButtonData buttonData)
		{
			// Must run before the data is replaced, because UnregisterShortcut removes the handler
			// using the old data's onClick.
			UnregisterShortcut();
			this.buttonData = buttonData;

			RefreshShortcut();
			RegisterShortcut();
			Refresh();
			MarkSelected(false);

			if (!string.IsNullOrEmpty(Data.highlightId))
			{
				// Removing before adding keeps a re-initialized button with the same id from being
				// listed twice.
				HudButtonHighlightSystem.Instance.ButtonRemoved(Data.highlightId, this);
				HudButtonHighlightSystem.Instance.ButtonAdded(Data.highlightId, this);
			}
		}

		public virtual void MarkSelected(bool val)
		{
			// Unity's overloaded equality treats a destroyed object as null, so calls made on a
			// destroyed button do nothing.
			if (this == null) return;
			selectedImage?.gameObject?.SetActive(val);
		}

		public void SetOnTop(Sprite onTopSprite)
		{
			// Also returns when both are null, that is, when there is no overlay and none is
			// requested.
			if (onTopImage?.sprite == onTopSprite) return;

			if (onTopSprite != null)
			{
				if (onTopImage == null)
				{
					onTopImage = Utils.CreateOntopImage(transform, onTopSprite, "OnTopImage");
				}
				else onTopImage.sprite = onTopSprite;
			}
			else if (onTopImage != null)
			{
				Destroy(onTopImage.gameObject);
				onTopImage = null;
			}
			// Writes the sprite back so a later Refresh reapplies the same overlay.
			buttonData.onTopSprite = onTopSprite;
		}

		public void Refresh()
		{
			if (buttonData.sprite != null)
			{
				sprite.sprite = buttonData.sprite;
			}
			// Clicks go through ButtonClicked, which plays the click sound before invoking
			// onClick.
			button.SetOnClick(ButtonClicked);
			SetOnTop(buttonData.onTopSprite);
		}

		public bool IsInteractible()
		{
			return button.interactable;
		}

		public virtual void SetInteractible(bool val)
		{
			button.interactable = val;
			// Tints the icon, and the overlay below, with the button's own color block, so they
			// follow the interactable state.
			sprite.color = val ? button.colors.normalColor : button.colors.disabledColor;
			if (onTopImage != null) onTopImage.color = val ? button.colors.normalColor : button.colors.disabledColor;
		}

		public void RegisterShortcut()
		{
			UnregisterShortcut();
			// KeyId.NA means no key shortcut. The earlier unregister has still cleared any
			// previous binding.
			if (buttonData == null || buttonData.shortcutKey == KeyId.NA) return;

			// Removing before adding keeps exactly one subscription when registration repeats.
			PubsubManager.Instance.onKeyBindingChanged -= RefreshShortcut;
			PubsubManager.Instance.onKeyBindingChanged += RefreshShortcut;

			if (buttonData.shortcutTextOnly == false)
			{
				InputManager.Instance.RegisterKeyPressed(buttonData.shortcutKey, buttonData.onClick, false);
				registeredShortcut = buttonData.shortcutKey;
			}
		}

		public void UnregisterShortcut()
		{
			if (PubsubManager.InstanceWithoutCreate != null)
				PubsubManager.InstanceWithoutCreate.onKeyBindingChanged -= RefreshShortcut;

			if (registeredShortcut == KeyId.NA) return;

			InputManager.Instance?.UnregisterKeyPressed(registeredShortcut, buttonData.onClick, false);
			registeredShortcut = KeyId.NA;
		}

		public void RefreshShortcut()
		{
			// A key shortcut takes precedence over a digit. Example: a six-character key display
			// string is cut to its first four characters.
			numberShortcut = -1;
			if (buttonData.shortcutKey != KeyId.NA)
			{
				string str = KeyBindingUtils.GetKeyDisplayStrShort(buttonData.shortcutKey);
				if (str.Length > 4) str = str.Substring(0, 4);
				shortcutTextObj = Utils.CreateShortcutText(transform, str, shortcutTextObj);
			}
			else if (buttonData.shortcutAlphaNumeric >= 0)
			{
				numberShortcut = buttonData.shortcutAlphaNumeric;
				shortcutTextObj = Utils.CreateShortcutText(transform, numberShortcut.ToString(), shortcutTextObj);
			}
			else if (shortcutTextObj != null)
			{
				// With no shortcut of either kind, an existing label is hidden rather than
				// destroyed.
				shortcutTextObj.gameObject.SetActive(false);
			}
		}

		public void UpdateButtonBadge(string text)
		{
			// The returned badge is stored and passed back in on the next call.
			badge = GameUtils.AddOrModifyBadge(transform, text, badge, null, null);
		}

		protected void ButtonClicked()
		{
			AudioManager.ClickSound();
			buttonData.onClick?.Invoke();
		}

		protected void OnKeyBindingChanged()
		{
			RefreshShortcut();
		}
	}
}
