/*
 * Plays one clip as a one-shot on its own AudioSource, optionally moving to a world position
 * first, and hands the source to a callback once playback has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class TemporaryAudioPlayer : MonoBehaviour
	{
		[SerializeField]
		public AudioSource audioSource;
		/// <summary>
		/// Must be non-null: it is invoked directly with the source once playback ends.
		/// </summary>
		Action<AudioSource> onDone;
		AudioClip playingClip;

		public void Initialize(AudioClip clip, Action<AudioSource> onDone)
		{
			this.onDone = onDone;
			playingClip = clip;
			audioSource.PlayOneShot(clip);
			StartCoroutine(NotifyWhenDone());
		}

		public void Initialize(AudioClip clip, Vector3 position, Action<AudioSource> onDone)
		{
			this.onDone = onDone;
			playingClip = clip;
			transform.position = position;
			audioSource.PlayOneShot(clip);
			StartCoroutine(NotifyWhenDone());
		}

		private IEnumerator NotifyWhenDone()
		{
			// Waits the length of the one-shot clip, then polls each frame
			// until the source is silent.
			yield return new WaitForSeconds(playingClip.length);
			while (audioSource.isPlaying)
			{
				yield return null;
			}
			this.onDone(audioSource);
		}
	}
}
