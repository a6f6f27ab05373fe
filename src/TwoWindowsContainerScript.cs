/*
 * Hosts a set of content panels inside one container window with a darkened backdrop.
 * SetActiveChildren closes whatever is open and stores the new set, which must be set before Open.
 * Open opens each child and subscribes to its close event, so closing one child closes the
 * container. Close closes the children before closing itself.
 */
using Infrastructure;


using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class TwoWindowsContainerScript : WindowPanelBaseScript
    {
        [SerializeField] protected Button closeButton;
        [SerializeField] protected Transform contentObj;
        [SerializeField] protected GameObject darkener;

        private ITwoWindowsContent[] currentOpen;
        public ITwoWindowsContent[] OpenChildren => currentOpen;

        // -------------------- Unity messages
        protected override void Awake()
        {
            closeButton.SetOnClick(Close);
            darkener.SetActive(true);
        }

        // -------------------- public API
        public void SetActiveChildren(params ITwoWindowsContent[] contents)
        {
            Close();
            currentOpen = contents;
        }
        
        // -------------------- PanelBaseScript
        public override void Open()
        {
            closeButton.gameObject.SetActive(true);
            foreach (var window in currentOpen)
            {
                window.Open();
                if (window is WindowPanelBaseScript child)
                {
                    // The handler removes itself, so each Open subscribes once per child and a
                    // reopened child does not fire stale handlers.
                    void whenChildCloses()
                    {
                        child.onClose -= whenChildCloses;
                        Close();
                    }
                    child.onClose += whenChildCloses;
                    // The container's own close button shows only when a child lacks one. With
                    // several window children, the last one decides.
                    closeButton.gameObject.SetActive(child.HasCloseButton == false);
                }
            }
            base.Open();
        }

        public override void Close()
        {
            if (IsOpen && currentOpen != null)
            {
                foreach (var window in currentOpen)
                {
                    window.Close();
                }
            }
            base.Close();
        }

        public T CreateChild<T>(T prefab) where T : Component, ITwoWindowsContent
        {
            var content = Utils.InstantiateChild(prefab, contentObj);
            SetupChild(content);
            return content;
        }

        protected void SetupChild(ITwoWindowsContent child)
        {
            if (child is PanelBaseScript panel)
            {
                // Turns off each created panel's open animation, since the container opens them
                // itself in Open.
                panel.showOpenAnimation = false;
            }
        }
    }
}
