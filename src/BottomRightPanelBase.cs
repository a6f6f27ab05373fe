/*
 * Base for panels that are shown and hidden by toggling their GameObject; Initialize stores the
 * systems manager for subclasses, and Open and Close are virtual so subclasses can extend them.
 */
using UnityEngine;

namespace RalsaNo
{

    public class BottomRightPanelBase : MonoBehaviour
    {

        protected SystemsManager systemsManager;

        public virtual void Initialize(SystemsManager systemsManager)
        {
            this.systemsManager = systemsManager;
        }

        public virtual void Close()
        {
            gameObject.SetActive(false);
        }

        public virtual void Open()
        {
            gameObject.SetActive(true);
        }
    }
}
