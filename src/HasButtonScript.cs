/*
 * Hands a click action to the button's SetOnClick and shows or hides a separately referenced
 * object that holds the button.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo
{
    public class HasButtonScript : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private GameObject buttonObj;

        public void Initialize(UnityAction action)
        {
            button.SetOnClick(action);
        }

        public void SetDisplayed(bool val)
        {
            buttonObj.SetActive(val);
        }
    }
}
