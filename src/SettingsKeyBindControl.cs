/*
 * Settings row for rebinding one input action. Initialize shows the localised action name, falling
 * back to the enum name, along with the current binding. The button opens a key prompt that calls
 * NewKeyPressed. That method ignores the cancel key, then scans the KeyCode values, skipping the
 * three main mouse buttons, and binds the first key pressed this frame that the input manager also
 * reports as down.
 */
using UnityEngine;
using TMPro;
using Infrastructure;
using UnityEngine.UI;

namespace RalsaNo
{
    public class SettingsKeyBindControl : MonoBehaviour
    {
        [SerializeField]
        protected TextMeshProUGUI titleText = null;
        [SerializeField]
        Button button = null;
        [SerializeField]
        protected TextMeshProUGUI assignedText = null;

        KeyId keyId;


        public void Initialize(KeyId keyId)
        {
            this.keyId = keyId;
            titleText.text = TextUtils.GetTextOrDefault("keymapping.action." + keyId.ToString(), keyId.ToString());
            button.SetOnClick(ChangeClicked);
            RefreshDisplay();
        }

        void ChangeClicked()
        {
            PanelManagerScript.OpenKeyPrompt(TextUtils.GetText("windows.keybind.selectnew.title"), TextUtils.GetText("windows.keybind.selectnew.text"), NewKeyPressed);
        }

        void NewKeyPressed()
        {
            if (InputManager.Instance.IsKeyDown(KeyId.Cancel, false, false))
            {
                return;
            }
            // If several keys were pressed in the same frame, enum order decides which one wins;
            // returning after the first match stops any further binding.
            foreach (KeyCode k in System.Enum.GetValues(typeof(KeyCode)))
            {
                if (k is >= KeyCode.Mouse0 and <= KeyCode.Mouse2)
                {
                    continue;
                }
                if (Input.GetKeyDown(k))
                {
                    if (InputManager.Instance.IsUnityKeyDown(k, false))
                    {
                        KeyBindingUtils.SetKeycode(keyId, k);
                        RefreshDisplay();
                        return;
                    }
                }
            }
        }

        void RefreshDisplay()
        {
            assignedText.text = KeyBindingUtils.GetKeyDisplayStr(keyId);
        }
    }
}
