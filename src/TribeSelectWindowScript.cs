/*
 * Lets the player page through all tribe types, shows the selected tribe's text, stats, image and
 * lock state, and hands the chosen tribe to a callback. Initialize replaces the global systems
 * with a fresh GameState, wires the buttons and restores the last confirmed index from
 * PlayerPrefs. Every index change goes through SelectTribe, which refreshes the display.
 * Confirming stores the index, destroys the global systems again, closes the window and only then
 * calls the callback.
 */
using Infrastructure;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class TribeSelectWindowScript : WindowPanelBaseScript
    {
        /// <summary>
        /// PlayerPrefs key that holds the index of the last confirmed tribe.
        /// </summary>
        private string prefKeyLastTribe = "~LAST-TRIBE~";
		[SerializeField]
		private TextMeshProUGUI tribeName;
		[SerializeField]
		private TextMeshProUGUI tribeDesc;
		[SerializeField]
		private TextMeshProUGUI tribeStats;
		[SerializeField]
		private Image tribeImage;
		[SerializeField]
		private Image lockedImage;
        [SerializeField]
        private TextMeshProUGUI lockedText;
        [SerializeField]
        private GameObject lockedTextObj;
		[SerializeField]
		private HudButtonScript prevButton;
		[SerializeField]
		private HudButtonScript nextButton;
		[SerializeField]
		private TextButtonSlabScript startButton;

		private System.Action<TribeType> action;

		private TribeType[] tribes;

		private int selectedIndex;

		public void Initialize(System.Action<TribeType> action)
		{
			GlobalSystemsManager.DestroyInstance();
			GlobalSystemsManager.CreateNew(new RalsaNo.State.GameState());
			Initialize(TextUtils.GetText("windows.tribeselect.title"));
			this.action = action;

			startButton.Initialize(new TextSlabContent(TextUtils.GetText("general.next"), "", "next"), new UnityActions { onClick = ButtonClicked });
			nextButton.Initialize(new HudButtonData { onClick = NextTribe });
			prevButton.Initialize(new HudButtonData { onClick = PrevTribe });

			tribes = TypesManager.Instance.GetAllEntities<TribeType>().ToArray();
			// The stored index is clamped to the current tribe count: a saved 5 with three tribes
			// becomes 2, and a negative value becomes 0.
			selectedIndex = Mathf.Clamp(PlayerPrefs.GetInt(prefKeyLastTribe, 0), 0, tribes.Length - 1);
			SelectTribe(selectedIndex);
		}

		private void SelectTribe(int tribeIndex)
		{
			selectedIndex = tribeIndex;
			RefreshSelectedTribe();
		}

		private void NextTribe()
		{
			// Paging stops at both ends instead of wrapping, and RefreshSelectedTribe also makes
			// the matching button non-interactive there.
			if (selectedIndex < tribes.Length - 1)
			{
				SelectTribe(selectedIndex + 1);
			}
		}

		private void PrevTribe()
		{
			if (selectedIndex > 0)
			{
				SelectTribe(selectedIndex - 1);
			}
		}

		private void RefreshSelectedTribe()
		{
			var tribe = tribes[selectedIndex];
			tribeName.text = tribe.Name;
			tribeDesc.text = tribe.Description;
			tribeStats.text = tribe.GetStatsDesc();
            tribeImage.sprite = tribe.TribeImage;
            prevButton.SetInteractible(selectedIndex > 0);
			nextButton.SetInteractible(selectedIndex < tribes.Length - 1);
			// Locked tribes can still be viewed, but the start button is disabled for them.
			startButton.Enabled = tribe.IsUnlocked;

            lockedImage.gameObject.SetActive(!tribe.IsUnlocked);
            lockedText.text = tribe.GetLockedText();
            // The lock text object shows only for a locked tribe whose lock text is not empty.
            lockedTextObj.SetActive(!string.IsNullOrEmpty(lockedText.text) && !tribe.IsUnlocked);
        }

		private void ButtonClicked()
		{
            PlayerPrefs.SetInt(prefKeyLastTribe, selectedIndex);
			var tribe = tribes[selectedIndex];
			// The global systems are destroyed before the callback, so the callback runs without
			// the instance created in Initialize.
			GlobalSystemsManager.DestroyInstance();
            Close();
            action(tribe);
        }
    }
}
