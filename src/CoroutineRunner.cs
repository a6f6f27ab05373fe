using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Shared host for coroutines that must not depend on the object that starts them; created on
	/// first access and kept across scene loads.
	/// </summary>
	public class CoroutineRunner : MonoBehaviour
	{
		private static CoroutineRunner _instance;

		public static CoroutineRunner Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GameObject("CoroutineRunner").AddComponent<CoroutineRunner>();
					DontDestroyOnLoad(_instance.gameObject);
				}

				return _instance;
			}
		}
	}
}
