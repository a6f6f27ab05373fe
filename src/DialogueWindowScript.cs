/*
 * Shows one line of dialogue in a window that cannot be closed the normal way. The text appears
 * one character at a time with a voice sound and configurable pauses, and the window closes once
 * the player confirms. Initialize sets the text, speed, portrait and close mode. The reveal
 * coroutine then starts either from OpenAnimationComplete, with a half-second window where
 * skipping is ignored, or from ShowText. Update and LateUpdate track mouse presses, so a click
 * counts only when released after a press this window saw. Open captures clicks and keys from
 * InputManager, and Close releases them.
 */
using System.Collections;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class DialogueWindowScript : WindowPanelBaseScript
	{
		public override bool CanClose => false;

		[SerializeField]
		protected TextMeshProUGUI textArea;
		[SerializeField]
		protected Image characterImage;
		[SerializeField]
		protected GameObject characterImageContainer;

		public bool isCompleteAndClicked;

		private Coroutine appearCoroutine;
		private float textSpeed;

		private System.Collections.Generic.Dictionary<string, float> pauseCharacters;

		private bool shouldCloseWhenFinished;

		/// <summary>
		/// Set on a press of either mouse button and cleared in LateUpdate once both are up. A
		/// release counts as a skip only after a press seen here.
		/// </summary>
		private bool mouseDown;

		protected void Update()
		{
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
				mouseDown = true;

			if (InputManager.Instance.IsKeyDown(KeyId.Cancel))
			{
				FinishDialogue();
				return;
			}

			// A click only finishes the dialogue once every character is visible. Earlier clicks
			// are handled by the reveal coroutine as a skip.
			if (IsSkipKey() && textArea.maxVisibleCharacters >= textArea.textInfo.characterCount)
				FinishDialogue();
		}

		protected void LateUpdate()
		{
			if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1))
				mouseDown = false;
		}

		public void Initialize(string title, string text, Sprite characterSprite, bool shouldCloseWhenFinished)
		{
			Initialize(title);

			if (windowBase.tmTitle != null)
				windowBase.tmTitle.gameObject.SetActive(!string.IsNullOrEmpty(title));

			pauseCharacters = GameConfig.Config.ParseDictionary<ConfigEntity>("display.dialogues.pause-characters").Select(x => new System.Collections.Generic.KeyValuePair<string, float>(x.Value.GetValue<string>("chars"), x.Value.GetValue<float>("pause"))).ToDictionary(x=> x.Key, x=> x.Value);

			textSpeed = GameConfig.Config.GetValue<float>("display.dialogues.text-speed");
			// A missing or zero setting falls back to 20, which is characters per second because
			// speedMod grows by unscaledDeltaTime times textSpeed.
			if (textSpeed == default)
				textSpeed = 20;

			// Re-initializing while text is still appearing stops the old reveal before the text
			// is replaced.
			if (appearCoroutine != null)
			{
				StopCoroutine(appearCoroutine);
				appearCoroutine = null;
			}

			textArea.text = text;
			textArea.maxVisibleCharacters = 0;

			if (characterSprite == null)
            {
				characterImageContainer.SetActive(false);
			}
            else
            {
				characterImage.sprite = characterSprite;
				characterImageContainer.SetActive(true);
			}

			this.shouldCloseWhenFinished = shouldCloseWhenFinished;

			isCompleteAndClicked = false;
			showOpenAnimation = true;
			rightClickClose = false;
		}

		public void ShowText()
		{
			appearCoroutine = StartCoroutine(TextAppearCoroutine(textArea, 0));
		}

		public override void Open()
		{
			base.Open();
			InputManager.Instance.InterceptClicks(this);
			InputManager.Instance.InterceptKeys(this);
		}

		public override void Close()
		{
			base.Close();

			// Deferred by a frame so the click or key that closed the dialogue is still
			// intercepted during this frame.
			Utils.RunNextFrame(() =>
			{
				InputManager.Instance.ReleaseClicks(this);
				InputManager.Instance.ReleaseKeys(this);
			});

			if (appearCoroutine != null)
			{
				StopCoroutine(appearCoroutine);
				appearCoroutine = null;
			}

			mouseDown = false;
		}

		protected override void OpenAnimationComplete()
		{
			base.OpenAnimationComplete();

			appearCoroutine = StartCoroutine(TextAppearCoroutine(textArea, 0.5f));
		}

		private IEnumerator TextAppearCoroutine(TextMeshProUGUI txt, float noskipTime)
		{

			int visibleCharCount = 0;
			float speedMod = 0;
			txt.maxVisibleCharacters = 0;
			txt.gameObject.SetActive(true);

			int voiceEvery = 2;
			int voiceCountdown = 0;

			while(true)
			{
				if (noskipTime >= 0)
				{
					noskipTime -= Time.unscaledDeltaTime;
				}

				// Fractional progress carries over between frames. For example, at speed 20 a 0.11
				// s frame adds 2.2, so two characters are shown and 0.2 remains.
				speedMod += Time.unscaledDeltaTime * textSpeed;
				while (speedMod > 1)
				{
					txt.maxVisibleCharacters = ++visibleCharCount;
					// The character's code drives the audio value below. For example, 'a' (97)
					// gives 9409 % 77 = 15, so the value is 16/77 ≈ 0.21, always within (0, 1].
					int hash = txt.text[visibleCharCount - 1];

					if (voiceCountdown <= 0)
					{
						AudioManager.PlayDialogueAudio("dialogue-audio", ((hash * hash) % 77 + 1) / 77.0f);
						// With voiceEvery 2, a sound plays on every second revealed character.
						voiceCountdown = voiceEvery;
					}
					voiceCountdown--;



					// The end is checked before any pause is applied, so a pause character at the
					// very end adds no delay.
					if (visibleCharCount >= txt.textInfo.characterCount)
					{
						yield break;
					}


					speedMod -= 1.0f;
					foreach (var kvp in pauseCharacters)
					{
						if (kvp.Key.Contains(txt.text[visibleCharCount - 1]))
						{
							// A pause in seconds becomes a debt in character units. For example, a
							// 0.3 s pause at speed 20 subtracts 6. If a character appears in
							// several keys, all of their pauses add up.
							speedMod -= kvp.Value * textSpeed;
						}
					}

				}

				// The huge value makes the next frame reveal everything that is left.
				if (noskipTime <= 0 && IsSkipKey())
					speedMod = 9999999;

				yield return null;
			}
		}

		private bool IsSkipKey()
		{
			return mouseDown && (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1));
		}

		private void FinishDialogue()
		{
			// The first finish only marks the dialogue complete, unless it was set to close when
			// finished. A second finish closes it.
			if (shouldCloseWhenFinished || isCompleteAndClicked)
			{
				Close();
				return;
			}

			isCompleteAndClicked = true;
		}
	}
}
