/*
 * Builds a row of tab buttons from TabData entries and keeps at most one of them marked as
 * selected. Initialize clears the tabs parent and creates one button per entry through CreateTab,
 * then marks startTab. Each button's click goes through ActivateTabAction, which marks that tab
 * when markSelectedWhenClickingTab is set and then runs the entry's onSelect.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RalsaNo
{
    public class TabsManagerScript : MonoBehaviour
    {
        public bool markSelectedWhenClickingTab = true;
        [SerializeField]
        protected Transform tabsList;
        [SerializeField]
        protected TabButtonSlabScript tabPrefab;

        public class TabData
        {
            public string title;
            public Action onSelect;
        }

        /// <summary>
        /// Buttons in creation order, so a tab's position in this list equals the index captured in
        /// its click handler.
        /// </summary>
        protected List<TabButtonSlabScript> tabButtons;
        /// <summary>
        /// Index into tabButtons of the marked tab, or -1 when none is marked. It is reset in
        /// Initialize so that an index from the destroyed buttons is never deselected.
        /// </summary>
        protected int selectedTab = -1;
        protected Action selectedTabAction;

        public void Initialize(TabData[] tabDatas, int startTab = 0)
        {
            tabsList.DestroyChildren();

            selectedTab = -1;
            tabButtons = new List<TabButtonSlabScript>();

            foreach (var item in tabDatas)
			{
                CreateTab(item.title, item.onSelect);
			}

            // A negative startTab leaves every tab unmarked. Otherwise it must be below the number
            // of entries, or the list indexer in MarkTabSelected throws.
            if (startTab >= 0)
            {
                MarkTabSelected(startTab);
            }
        }

        protected void CreateTab(string text, Action action)
        {
            var tabButton = tabPrefab.InstantiateChild<TabButtonSlabScript>(tabsList);
            var textSlabContent = new TextSlabContent(text, null, tabButtons.Count.ToString());
            tabButton.Initialize(textSlabContent, actions: GetTabActions(tabButtons.Count, action));
            tabButtons.Add(tabButton);
        }

        /// <summary>
        /// index is a parameter, so each click lambda keeps its own copy: the third tab always
        /// reports 2, whatever tabButtons.Count becomes later.
        /// </summary>
        protected UnityActions GetTabActions(int index, Action action)
		{
            return new UnityActions
            {
                onClick = () => ActivateTabAction(index, action)
            };
		}

        protected void ActivateTabAction(int index, Action action)
		{
			if (markSelectedWhenClickingTab)
			{
				MarkTabSelected(index);
			}

			action?.Invoke();
		}

        public void MarkTabSelected(int index)
		{
            if (selectedTab >= 0)
			{
                tabButtons[selectedTab].SetSelected(false);
			}

            tabButtons[index].SetSelected(true);
            selectedTab = index;
		}
    }
}
