/*
 * Tracks open panels in the order they were opened, so the most recent panel can be looked up. The
 * manager creates its own Unity object the first time Instance is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
    public class OpenWindowsManager : MonoBehaviour
    {
        private static OpenWindowsManager _instance;

        public static OpenWindowsManager InstanceWithoutCreate
        {
            get { return _instance; }
        }

        public static OpenWindowsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    Debug.Log("Instantiating Pubsub");
                    _instance = new GameObject("OpenWindowsManager").AddComponent<OpenWindowsManager>();
                }
                return _instance;
            }
        }

        List<PanelBaseScript> openWindows = new List<PanelBaseScript>();

        public void WindowClosed(PanelBaseScript window)
        {
            openWindows.Remove(window);
        }
        /// <summary>
        /// A window already in the list keeps its place, so reopening it does not make it the last
        /// one.
        /// </summary>
        public void WindowOpened(PanelBaseScript window)
        {
            if (openWindows.IndexOf(window) < 0)
                openWindows.Add(window);
        }

        /// <summary>
        /// Null when no window is open.
        /// </summary>
        public PanelBaseScript GetLastOpenedWindow()
        {
            return openWindows.LastOrDefault();
        }
    }
}
