/*
 * Holds a single shouldBlock flag on an object. It has no behavior of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
    public class OverrideClickBlocking : MonoBehaviour
    {
        public bool shouldBlock;
    }
}
