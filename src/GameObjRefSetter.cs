/*
 * Registers its GameObject with GameObjRefManager under the serialized key on Awake, optionally
 * deactivating it afterwards so it starts hidden yet stays registered.
 */
using UnityEngine;

namespace RalsaNo
{
    public class GameObjRefSetter : MonoBehaviour
    {
        [SerializeField]
        protected string key;
        [SerializeField]
        protected bool disableAfterSetup;

        protected void Awake()
        {
            GameObjRefManager.Instance.AddRef(key, gameObject);
            if (disableAfterSetup)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
