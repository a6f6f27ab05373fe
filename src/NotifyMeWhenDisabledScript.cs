/*
 * Raises onDisabled and onDestroy from Unity's OnDisable and OnDestroy callbacks so other objects
 * can react to this component's lifecycle.
 */
using System;
using UnityEngine;

namespace RalsaNo
{
    public class NotifyMeWhenDisabledScript : MonoBehaviour
    {
        public event Action onDestroy;
        public event Action onDisabled;

        private void OnDisable()
        {
            onDisabled?.Invoke();
        }

        private void OnDestroy()
        {
            onDestroy?.Invoke();
        }
    }
}
