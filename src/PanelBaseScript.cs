using System;
using System.Collections;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Base of the game's panels and windows: opening, hiding, closing and refreshing what they
	/// show. Closing tells OpenWindowsManager and the PanelManager, then runs onClose.
	/// </summary>
	public abstract class PanelBaseScript : MonoBehaviour, ITwoWindowsContent
	{
		private const float OpenAnimationSeconds = 0.15f;

		public event Action onClose;
		public bool showOpenAnimation = true;

		public virtual bool CanClose => true;

		protected virtual bool AnimateOpen => true;

		public bool IsOpen { get; private set; }

		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void Update()
		{
		}

		public virtual void Open()
		{
			IsOpen = true;
			gameObject.SetActive(true);
			RefreshDisplay();
			if (AnimateOpen && showOpenAnimation && gameObject.activeInHierarchy)
			{
				StartCoroutine(OpenAnimation());
			}
			else
			{
				OpenAnimationComplete();
			}
		}

		/// <summary>
		/// Opens again without the open animation, so a rebuilt panel shows its new contents.
		/// </summary>
		public void Reopen()
		{
			bool animate = showOpenAnimation;
			showOpenAnimation = false;
			Open();
			showOpenAnimation = animate;
		}

		/// <summary>
		/// Takes the panel out of view and off the PanelManager's open panel, without closing it.
		/// </summary>
		public void Hide()
		{
			IsOpen = false;
			gameObject.SetActive(false);
			SystemsManager.Instance?.PanelManager?.PanelHidden(this);
		}

		public virtual void Close()
		{
			bool wasOpen = IsOpen;
			IsOpen = false;
			gameObject.SetActive(false);
			OpenWindowsManager.InstanceWithoutCreate?.WindowClosed(this);
			var panelManager = SystemsManager.Instance?.PanelManager;
			if (panelManager != null)
			{
				panelManager.PanelHidden(this);
				panelManager.PanelClosed(this);
			}
			if (wasOpen)
			{
				onClose?.Invoke();
			}
		}

		/// <summary>
		/// Runs the action on the next close only.
		/// </summary>
		public void AddSingleOnclose(Action action)
		{
			Action once = null;
			once = () =>
			{
				onClose -= once;
				action();
			};
			onClose += once;
		}

		protected virtual void OpenAnimationComplete()
		{
		}

		protected virtual void RefreshDisplay()
		{
		}

		private IEnumerator OpenAnimation()
		{
			for (float t = 0f; t < OpenAnimationSeconds; t += Time.unscaledDeltaTime)
			{
				transform.localScale = Vector3.one * Mathf.Lerp(0.8f, 1f, t / OpenAnimationSeconds);
				yield return null;
			}
			transform.localScale = Vector3.one;
			OpenAnimationComplete();
		}
	}
}
