/*
 * Maps each KeyId to a Unity KeyCode, combining defaults from the keybind config section with
 * player overrides stored in PlayerPrefs under _KEY_ plus the KeyId name. The merged table is
 * built on first use and cached. SetKeycode writes through to both the cache and PlayerPrefs,
 * while ResetKeys deletes the overrides and drops the cache so the next lookup rebuilds from
 * defaults. Both notify PubsubManager subscribers and hide the context hints window. Display
 * helpers turn a binding into localized text, falling back to the KeyCode name.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public static class KeyBindingUtils
    {
        private static readonly string KeyBindingIdFormat = "_KEY_{0}";

        /// <summary>
        /// Null means not built yet; the KeyBindings getter fills it from GetKeyBindings on first
        /// access.
        /// </summary>
        private static Dictionary<KeyId, KeyCode> _keyBindings = null;
        private static Dictionary<KeyId, KeyCode> KeyBindings
        {
            get
            {
                if (_keyBindings == null)
                {
                    _keyBindings = GetKeyBindings();
                }

                return _keyBindings;
            }
        }

        /// <summary>
        /// Cancel and Pause keep their bindings but are reported as not configurable.
        /// </summary>
        private static HashSet<KeyId> nonConfigurableKeys = new HashSet<KeyId>
        {
            KeyId.Cancel,
            KeyId.Pause,
        };

        public static KeyCode GetKeycode(KeyId keyId)
        {
            // A KeyId with no binding gets JoystickButton15 rather than an error.
            return KeyBindings.GetOrDefault(keyId, KeyCode.JoystickButton15);
        }
        
        public static void SetKeycode(KeyId keyId, KeyCode keyCode)
        {
            KeyBindings[keyId] = keyCode;
            // Stores the KeyCode's enum name, which GetKeyBindings parses back on the next
            // rebuild.
            PlayerPrefs.SetString(string.Format(KeyBindingIdFormat, keyId.ToString()), keyCode.ToString());
            PubsubManager.Instance.DispatchKeyBindingChanged();
            SystemsManager.Instance?.PanelManager?.HideContextHintsWindow();
        }
        
        public static void ResetKeys()
        {
            foreach (KeyId keyId in System.Enum.GetValues(typeof(KeyId)))
            {
                var key = string.Format(KeyBindingIdFormat, keyId.ToString());
                if (PlayerPrefs.HasKey(key))
                {
                    PlayerPrefs.DeleteKey(key);
                }
            }

            _keyBindings = null;
            PubsubManager.Instance.DispatchKeyBindingChanged();
            SystemsManager.Instance?.PanelManager?.HideContextHintsWindow();
        }

        /// <summary>
        /// Lookup order: short text for the exact key name, then its lowercase form, then the full
        /// display string from GetKeyDisplayStr.
        /// </summary>
        public static string GetKeyDisplayStrShort(KeyId key)
        {
            var keyText = GetTextKeyForKeyId(key);
            if (TextUtils.HasKeyAndId("keymapping.keys-short.{0}", keyText))
            {
                return TextUtils.GetTextFromKeyAndId("keymapping.keys-short.{0}", keyText);
            }
            
            var keyStr = keyText.ToLower();
            if (TextUtils.HasKeyAndId("keymapping.keys-short.{0}", keyStr))
            {
                return TextUtils.GetTextFromKeyAndId("keymapping.keys-short.{0}", keyStr);
            }

            return GetKeyDisplayStr(key);
        }

        /// <summary>
        /// Example: KeyCode.Space tries keymapping.keys.Space, then keymapping.keys.space, and
        /// otherwise returns "Space".
        /// </summary>
        public static string GetKeyDisplayStr(KeyId key)
        {
            var keyText = GetTextKeyForKeyId(key);
            if (TextUtils.HasKeyAndId("keymapping.keys.{0}", keyText))
            {
                return TextUtils.GetTextFromKeyAndId("keymapping.keys.{0}", keyText);
            }
            
            var keyStr = keyText.ToLower();
            if (TextUtils.HasKeyAndId("keymapping.keys.{0}", keyStr))
            {
                return TextUtils.GetTextFromKeyAndId("keymapping.keys.{0}", keyStr);
            }

            return keyText;
        }

        private static string GetTextKeyForKeyId(KeyId key)
        {
            var keyCode = GetKeycode(key);
            var keyCodeString = keyCode.ToString();
            // Number-row KeyCodes are named Alpha0 to Alpha9, so the prefix is dropped: Alpha1
            // becomes "1".
            if (keyCodeString.StartsWith("Alpha"))
            {
                return keyCodeString.Substring("Alpha".Length);
            }

            return keyCodeString;
        }

        public static bool IsConfigurable(KeyId keyId)
        {
            // A key needs a binding, default or stored, and must not be in nonConfigurableKeys.
            return (KeyBindings.ContainsKey(keyId) && !nonConfigurableKeys.Contains(keyId));
        }
        
        /// <summary>
        /// Group name to KeyIds from the config defaults only, reparsed on every access; player
        /// overrides are not applied here.
        /// </summary>
        public static Dictionary<string, IEnumerable<KeyId>> KeysByOrder => GetDefaultBindings().ToDictionary(x => x.Key, x => x.Value.Keys.AsEnumerable());
        
        private static Dictionary<string, Dictionary<KeyId, KeyCode>> GetDefaultBindings()
        {
            var keyConfig = GameConfig.Config.GetChild("keybind");
            return keyConfig.ParseDictionary((ent, key) =>
            {
                return ent.ParseDictionarySpecificKey<KeyId, KeyCode>();
            });
        }

        /// <summary>
        /// Later groups overwrite earlier ones for a repeated KeyId, then stored overrides replace
        /// defaults and may add KeyIds with no default. A stored name that Enum.Parse does not
        /// recognise throws ArgumentException, and the rebuild fails.
        /// </summary>
        private static Dictionary<KeyId, KeyCode> GetKeyBindings()
        {
            var result = new Dictionary<KeyId, KeyCode>();

            foreach (var parentEntry in GetDefaultBindings())
            {
                foreach (var entry in parentEntry.Value)
                {
                    result[entry.Key] = entry.Value;
                }
            }

            foreach (KeyId keyId in System.Enum.GetValues(typeof(KeyId)))
            {
                var key = string.Format(KeyBindingIdFormat, keyId.ToString());
                if (PlayerPrefs.HasKey(key))
                {
                    result[keyId] = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString(key));
                }
            }

            return result;
        }
    }
}
