using System;
using Infrastructure;
using UnityEngine;
using UnityEngine.Video;

namespace RalsaNo
{
	/// <summary>
	/// Plays a video from Videos/ over everything and runs the callback when it ends or a key or
	/// mouse button skips it; the transition survives the scene load that the callback starts.
	/// </summary>
	public class VideoSceneScript : MonoBehaviour
	{
		private Action onDone;
		private bool done;

		public static VideoSceneScript CreateTransition(string videoName, Action onDone)
		{
			var obj = new GameObject("VideoTransition");
			DontDestroyOnLoad(obj);
			var script = obj.AddComponent<VideoSceneScript>();
			script.onDone = onDone;
			var player = obj.AddComponent<VideoPlayer>();
			player.clip = ResourceLoader<VideoClip>.GetResource("Videos/" + videoName);
			player.loopPointReached += source => script.Finish();
			player.Play();
			return script;
		}

		private void Update()
		{
			if (Input.anyKeyDown)
			{
				Finish();
			}
		}

		private void Finish()
		{
			if (done)
			{
				return;
			}
			done = true;
			onDone?.Invoke();
			Destroy(gameObject);
		}
	}
}
