/*
 * Shows a sequence of page objects one at a time and moves to the next page on any key press.
 * Input is ignored for half a second after each page appears, measured in unscaled time so the
 * game's timeScale has no effect. After the last page, the window invokes the callback and
 * deactivates itself.
 */
using System;
using UnityEngine;

namespace RalsaNo
{
    public class CreditsWindowScript : MonoBehaviour
    {
        [SerializeField] protected GameObject[] pages;

        private int currentPage;
        private Action callback;
        private float delay;

        private void Update()
        {
            if (delay > 0)
            {
                delay -= Time.unscaledDeltaTime;
                return;
            }

            if (Input.anyKeyDown)
            {
                ShowNextPage();
            }
        }

        public void Show(Action callback)
        {
            // Starting at -1 makes the first ShowNextPage skip hiding a page and move to page 0.
            // With an empty pages array, the callback runs at once and the window hides.
            currentPage = -1;

            this.callback = callback;
            foreach (var p in pages)
            {
                p.SetActive(false);
            }

            gameObject.SetActive(true);

            ShowNextPage();
        }

        private void ShowNextPage()
        {
            if (currentPage >= 0)
            {
                pages[currentPage].SetActive(false);
            }

            currentPage++;

            if (currentPage >= pages.Length)
            {
                callback?.Invoke();
                gameObject.SetActive(false);
                return;
            }

            pages[currentPage].SetActive(true);

            delay = 0.5f;
        }
    }
}
