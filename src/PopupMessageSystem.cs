/*
 * Queues tutorial and dialogue popups and opens them one at a time from Simulate. Simulate waits
 * while the tutorial window is open or the dialogue window is still in progress. Once a dialogue
 * is complete and clicked, Simulate shows the next queued entry, or closes the dialogue window if
 * the queue is empty. Dialogue entries take their sprite from the message's image key, and only
 * tutorial entries carry rewards.
 */
using System.Collections;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class PopupMessageSystem
    {
        public static PopupMessageSystem Instance { get; protected set; }

        private Queue<PopupMessageInstance> queuedPopups = new Queue<PopupMessageInstance>();

        public PopupMessageSystem()
        {
            // Each construction replaces the static Instance.
            Instance = this;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // A dialogue that is complete and clicked does not count as open, so the next entry
            // can take its place.
            if (IsPopupAlreadyOpen())
                return;

            if (queuedPopups.Count > 0)
            {
                PopupMessageInstance popupMessageInstance = queuedPopups.Dequeue();
                if (popupMessageInstance.showAsDialogue)
                {
                    // The message's image key is looked up under Sprites/Councilmen.
                    UnityEngine.Sprite sprite = Utils.GetSprite("Sprites/Councilmen", popupMessageInstance.message.image);
                    SystemsManager.Instance.PanelManager.OpenDialogueWindow(popupMessageInstance.title,
                        popupMessageInstance.message.text, sprite, popupMessageInstance.shouldCloseWhenFinished);
                }
                else
                {
                    SystemsManager.Instance.PanelManager.ShowTutorial(popupMessageInstance.title, popupMessageInstance.message, popupMessageInstance.rewards);
                }
            }
            else if (SystemsManager.Instance.PanelManager.DialogueWindow.IsOpen && SystemsManager.Instance.PanelManager.DialogueWindow.isCompleteAndClicked)
            {
                SystemsManager.Instance.PanelManager.ClosePanel(SystemsManager.Instance.PanelManager.DialogueWindow);
            }
        }

        public void ShowPopup(string title, TextWithVideoOrImage popup, Inventory rewards = null)
        {
            queuedPopups.Enqueue(new PopupMessageInstance(title, popup, rewards));
        }

        public void ShowDialoguePopup(string title, TextWithVideoOrImage popup, bool isLast)
        {
            // isLast goes to OpenDialogueWindow as its close-when-finished flag.
            queuedPopups.Enqueue(new PopupMessageInstance(title, popup, null) { showAsDialogue = true, shouldCloseWhenFinished = isLast });
        }

        public void ShowDialoguePopup(string character, string text, bool isLast)
        {
            // The character name builds both the config key for the sprite and the text key for
            // the title. The text is stored with no video.
            string imageKey = GameConfig.Config.GetValueOrDefault<string>($"config.dialogues.characters.{character}.sprite");
            TextWithVideoOrImage message = new TextWithVideoOrImage(text, null, imageKey);
            string title = TextUtils.GetText($"dialogue-characters.{character}.name");
            queuedPopups.Enqueue(new PopupMessageInstance(title, message, null) { showAsDialogue = true, shouldCloseWhenFinished = isLast });
        }

        private bool IsPopupAlreadyOpen()
        {
            return SystemsManager.Instance.PanelManager.TutorialWindow.IsOpen || (SystemsManager.Instance.PanelManager.DialogueWindow.IsOpen && !SystemsManager.Instance.PanelManager.DialogueWindow.isCompleteAndClicked);
        }

        public class PopupMessageInstance
        {
            public TextWithVideoOrImage message;
            public string title;
            public Inventory rewards;

            public bool showAsDialogue;
            public bool shouldCloseWhenFinished;

            public PopupMessageInstance(string title, TextWithVideoOrImage message, Inventory rewards)
            {
                this.title = title;
                this.message = message;
                this.rewards = rewards;
            }
        }
    }
}
