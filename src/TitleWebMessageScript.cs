/*
 * Fetches a title-screen message from a web endpoint, keyed by build number, and shows it in a
 * message window on request. Start runs as a coroutine on the lazily created persistent instance
 * and fills the message fields. DoShow does nothing until that request has finished.
 */
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.Networking;

namespace RalsaNo {
	public class TitleWebMessageScript : MonoBehaviour {
		static TitleWebMessageScript _instance;
		public string msg;
		public string lnk;
		public int showOnce;
		public bool isWrDone;
		public bool isShown;

		/// <summary>
		/// Creates the component's GameObject on first access; DontDestroyOnLoad keeps it across
		/// scene loads.
		/// </summary>
		public static TitleWebMessageScript Instance {
			get {
				if (_instance == null) {
					_instance = new GameObject("TitleWebMessageScript").AddComponent<TitleWebMessageScript>();
					DontDestroyOnLoad(_instance);
				}
				return _instance;
			}
		}

		#region Public methods.
		public void DoShow() {
			if (isShown) {
				return;
			}
			if (!isWrDone) {
				return;
			}
			if (string.IsNullOrEmpty(msg)) {
				return;
			}
			// Marked shown before the once-check, so a skipped message is not retried this
			// session.
			isShown = true;
			// Positive show-once values are remembered; e.g. a stored 3 blocks values up to 3,
			// while a value of 4 shows once and is stored.
			if (showOnce > 0) {
				var showedLastTime = PlayerPrefs.GetInt("~LastWebMessage~", -1);
				if (showedLastTime >= showOnce) {
					return;
				}
				PlayerPrefs.SetInt("~LastWebMessage~", showOnce);
			}
			PanelManagerScript.OpenMessageWindow(null, msg, null);
		}
		#endregion
		#region Private methods.

		IEnumerator Start() {
			var bv = GameConfig.VersionBuildNumber;
			using (UnityWebRequest wr = UnityWebRequest.Get("https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec?buildnum=" + bv)) {
				yield return wr.SendWebRequest();
				// Set on failure too, so DoShow then finds an empty message and returns.
				isWrDone = true;
				if (wr.isNetworkError) {
					Utils.LogException("Error getting title message data: " + wr.error);
				} else {
					var obj = (Dictionary<string, object>)MiniJSON.Json.Deserialize(wr.downloadHandler.text);
					msg = obj["msg"].ToString();
					lnk = obj["url"].ToString();
					if (!int.TryParse(obj["show-once"].ToString(), out showOnce)) {
						showOnce = -1;
					}
				}
			}
		}
		#endregion
	}
}
