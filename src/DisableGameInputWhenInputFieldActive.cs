/*
 * Polls a TMP input field every frame and asks the InputManager to intercept keys while the field
 * has focus. It releases them when focus is lost or this component is disabled. The isDisabled
 * flag pairs each intercept with exactly one release.
 */
using UnityEngine;
using TMPro;
using System.Collections;

namespace RalsaNo
{
    public class DisableGameInputWhenInputFieldActive : MonoBehaviour
    {
        [SerializeField] protected TMP_InputField inputField;
        protected bool isDisabled;

        void OnEnable()
        {
            StartCoroutine(DisableAsNeededCoroutine());
        }
        void OnDisable()
        {
            // Releases keys only if the coroutine had intercepted them, and clears the flag so a
            // later enable starts from a released state.
            if (isDisabled)
            {
                InputManager.Instance?.ReleaseKeys(this);
                isDisabled = false;
            }
        }
        protected IEnumerator DisableAsNeededCoroutine()
        {
            // The manager is read once when the coroutine starts, and that same reference is used
            // for every later intercept and release.
            var inputManager = InputManager.Instance;
            while(true)
            {
                if(inputField.isFocused && !isDisabled)
                {
                    inputManager.InterceptKeys(this);
                    isDisabled = true;
                }
                else if(!inputField.isFocused && isDisabled)
                {
                    inputManager.ReleaseKeys(this);
                    isDisabled = false;
                }
                yield return null;
            }
        }
    }
}
