/*
 * Splash message with a title and body; Alpha fades the whole object through a CanvasGroup.
 */
using UnityEngine;
using TMPro;

namespace RalsaNo
{
	public class SplashMessageScript : MonoBehaviour
	{
		public float Alpha
		{
			get
			{
				return this.CanvasGroup.alpha;
			}
			set
			{
				this.CanvasGroup.alpha = value;
			}
		}

		protected CanvasGroup CanvasGroup
		{
			get
			{
				// The CanvasGroup is found or added on first access and then cached, so setting
				// Alpha works even if the prefab has none.
				return this._canvasGroup ?? (this._canvasGroup = this.GetCanvasGroup());
			}
		}

		public void Initialize(string title, string text)
		{
			this.title.text = title;
			this.text.text = text;
		}

		protected CanvasGroup GetCanvasGroup()
		{
			CanvasGroup canvasGroup = base.gameObject.GetComponent<CanvasGroup>();
			if (canvasGroup == null)
			{
				canvasGroup = base.gameObject.AddComponent<CanvasGroup>();
			}
			return canvasGroup;
		}

		[SerializeField]
		private TextMeshProUGUI title;

		[SerializeField]
		private TextMeshProUGUI text;

		protected CanvasGroup _canvasGroup;
	}
}
