/*
 * Builds a paged grid of HUD buttons from a list of button data and keeps a lookup from each data
 * object to the button created for it. Initialize stores the list and calls ShowButtons, which
 * destroys the grid's children and rebuilds only the current page. When there are more entries
 * than maxAmount, each page holds maxAmount - 1 entries plus a generated next button whose click
 * advances the page and rebuilds. Selection, toggle, refresh and badge calls all go through that
 * lookup, so they only reach buttons on the page now shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace RalsaNo
{
    public class ButtonsPanelScript : MonoBehaviour
    {
        [SerializeField] protected int maxAmount = 10;
        [SerializeField] protected GridLayoutGroup buttonsContainer;
        [SerializeField] protected HudButtonScript buttonPrefab;
        public bool clearSelectedOnClose = true;
        /// <summary>
        /// Cleared and refilled on every rebuild, so it holds only the buttons currently in the
        /// grid. HudButtonData does not override equality here, so keys match by reference.
        /// </summary>
        protected Dictionary<HudButtonData, HudButtonScript> buttonScripts = new Dictionary<HudButtonData, HudButtonScript>();
        protected HudButtonScript currentSelected;
        public HudButtonData CurrentSelected => (currentSelected)?.Data;
        public HudButtonScript CurrentSelectedScript => currentSelected;

        public IEnumerable<KeyValuePair<HudButtonData, HudButtonScript>> AllButtons => buttonScripts;

        public bool IsOpen => gameObject != null && gameObject.activeInHierarchy;

        private List<HudButtonData> buttonDataList;
        private int page;
        private bool alphaNumericShortcuts;

        public void Initialize(IEnumerable<HudButtonData> buttons, bool alphaNumericShortcuts = false, bool keepPage = false)
        {
            this.alphaNumericShortcuts = alphaNumericShortcuts;
            buttonDataList = buttons.ToList();
            if (!keepPage)
            {
                page = 0;
            }

            // A kept page that now starts past the end of a shorter list falls back to the first
            // page. For example, page 2 with maxAmount 10 starts at entry 18, so a list of 15
            // entries resets it to 0.
            if (page * (maxAmount - 1) >= buttonDataList.Count)
            {
                page = 0;
            }

            ShowButtons();
        }

        private void ShowButtons()
        {
            buttonsContainer.transform.DestroyChildren();
            buttonScripts.Clear();
            // Page p starts at entry p * (maxAmount - 1), and index is the slot for the next
            // button. With maxAmount 10 and 23 entries, page 0 shows entries 0-8 with next at 9,
            // and page 1 shows 9-17 with next at 18. Page 2 shows 18-22 with next at 23, which is
            // why the loop may reach Count.
            var offset = page * (maxAmount - 1);
            var index = offset + maxAmount - 1;
            var i = 0;
            for (int dataIndex = offset; dataIndex <= buttonDataList.Count && dataIndex <= index; dataIndex++)
            {
                // Lists of at most maxAmount entries get no paging. With 10 entries all ten show
                // on one page, and an empty list creates no buttons.
                if (dataIndex >= buttonDataList.Count && buttonDataList.Count <= maxAmount)
                {
                    break;
                }

                HudButtonData data;
                var isPageBtn = false;
                if (buttonDataList.Count > maxAmount && (dataIndex == index || dataIndex == buttonDataList.Count))
                {
                    data = new HudButtonData
                    {
                        sprite = Utils.GetSprite("Sprites/Ui/icon-rightarrow", false),
                        hoverText = TextUtils.GetText("general.next"),
                        onClick = () =>
                        {
                            page++;
                            // Wraps after the last page: with 23 entries and maxAmount 10, page 3
                            // would start at entry 27, so it returns to page 0.
                            if ((page * (maxAmount - 1)) >= buttonDataList.Count)
                            {
                                page = 0;
                            }

                            ShowButtons();
                        }
                    };
                    isPageBtn = true;
                }
                else
                {
                    data = buttonDataList[dataIndex];
                }

                // An entry opts in with a non-negative shortcutAlphaNumeric. Its key shortcut is
                // cleared and it gets its position on the page, (i + 1) % maxAmount, so with
                // maxAmount 10 the tenth button gets 0. This writes into the caller's data
                // objects.
                if (alphaNumericShortcuts && data.shortcutAlphaNumeric >= 0)
                {
                    data.shortcutKey = KeyId.NA;
                    data.shortcutAlphaNumeric = (i + 1) % maxAmount;
                    if (isPageBtn)
                    {
                        data.shortcutAlphaNumeric = 0;
                    }
                }

                var script = Utils.InstantiateChild(buttonPrefab, buttonsContainer.transform);
                script.Initialize(data);
                buttonScripts[data] = script;
                i++;
            }
        }

        public void Close()
        {
            gameObject.SetActive(false);
            if (clearSelectedOnClose)
            {
                currentSelected?.MarkSelected(false);
                currentSelected = null;
            }
        }

        public void Open()
        {
            gameObject.SetActive(true);
        }

        public void MarkSelected(HudButtonData button)
        {
            // The previous selection is cleared before the lookup. If the lookup yields no script,
            // currentSelected ends up null.
            currentSelected?.MarkSelected(false);
            currentSelected = null;
            if (button != null)
            {
                var script = buttonScripts.GetOrDefault(button);
                script?.MarkSelected(true);
                currentSelected = script;
            }
        }

        public void MarkToggled(HudButtonData button, bool val)
        {
            var script = buttonScripts.GetOrDefault(button);
            script?.MarkSelected(val);
        }

        public void Refresh()
        {
            foreach (var script in buttonScripts.Values)
            {
                script.Refresh();
            }
        }

        public void RefreshShortcuts()
        {
            foreach (var script in buttonScripts.Values)
            {
                script.RefreshShortcut();
                script.RegisterShortcut();
            }
        }

        public HudButtonScript GetButtonScript(HudButtonData data)
        {
            return buttonScripts.GetOrDefault(data);
        }

        public void UpdateButtonBadge(HudButtonData buttonData, string text)
        {
            GetButtonScript(buttonData)?.UpdateButtonBadge(text);
        }
    }
}
