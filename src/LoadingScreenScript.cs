using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// The panel that covers the game scene while it loads: the scene's loading work runs in its
	/// first frame, after which the panel hides itself.
	/// </summary>
	public class LoadingScreenScript : MonoBehaviour
	{
		public bool IsLoading => gameObject.activeInHierarchy;

		private void Update()
		{
			gameObject.SetActive(false);
		}
	}
}
