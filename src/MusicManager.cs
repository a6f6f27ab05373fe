/*
 * Plays music through one shared AudioSource, with clip definitions from the audio config or built
 * on demand from the "Music/{name}" pattern plus an optional "-loop" variant. Simulate must run
 * every frame: it swaps an intro clip to its loop variant after a countdown, fires the done
 * callback when a clip ends, and restarts the fallback DefaultMusicPlayer after a pause.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MusicManager 
	{
		public class MusicDef
		{
			public string clipId;
			public AudioClip clipFile;
			public float volume;
			public AudioClip loopClipFile;
			public float loopSwitchTime = 30;
		}

		Dictionary<string, MusicDef> musicDefs = new Dictionary<string, MusicDef>();
		DefaultMusicPlayer defaultMusicPlayer;
		private string defaultFilename = "Music/{0}";

		private AudioSource musicSource;
		private float defaultVolume;

		private MusicDef currentPlaying;
		private Action<bool> currentOnDone;
		/// <summary>
		/// Seconds left before switching to the loop clip; any value at or below zero means no
		/// switch is pending.
		/// </summary>
		private float timeToSwitch = -1;

		public MusicManager(AudioManager audioManager)
		{
			defaultVolume = GameConfig.Config.GetValue<float>("audio.settings.music-default-volume");

			musicDefs = ConfigUtils.ParseDictionary(GameConfig.Config.GetChild("audio.music-clips"), null, (ConfigEntity config, string key) =>
			{
				var defaultClipName = config.GetValueOrDefault("clip", string.Format(defaultFilename, key));
				var defaultLoopClipName = config.GetValueOrDefault("loop-clip", string.Format(defaultFilename, key + "-loop"));
				return new MusicDef
				{
					clipFile = ResourceLoader<AudioClip>.GetResource("Audio", defaultClipName),
					volume = config.GetValueOrDefault<float>("volume", defaultVolume),
					clipId = key,
					loopClipFile = ResourceLoader<AudioClip>.GetResource("Audio", defaultLoopClipName, true),
					loopSwitchTime = config.GetValueOrDefault<float>("loop-switch-time", 30),
				};
			});

			musicSource = GameObjRefManager.Instance.GetRef<AudioSource>("music-player");
			defaultMusicPlayer = new DefaultMusicPlayer(this);
		}

		public void DisableDefaultPlayer()
		{
			if (defaultMusicPlayer != null)
			{
				defaultMusicPlayer.Stop();
				defaultMusicPlayer = null;
			}
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			if (timeToSwitch > 0 && currentPlaying != null && currentPlaying.loopClipFile != null)
			{
				// Counts down by the unscaledTime argument, not deltaTime; the loop clip resumes
				// at the intro's position, e.g. 30 s into the intro starts the loop clip at 30 s.
				timeToSwitch -= unscaledTime;
				if (timeToSwitch <= 0)
				{
					var playedTime = musicSource.time;
					musicSource.clip = currentPlaying.loopClipFile;
					musicSource.time = playedTime;
					musicSource.Play();
				}
			}

			// Captured before the end check, so a clip that just finished leads to the long random
			// pause while idle startup waits a fixed 3 seconds.
			var wasPlayingMusic = currentPlaying != null;

			if (currentPlaying != null && !musicSource.isPlaying)
			{
				StopCurrentMusic(true);
			}

			if (currentPlaying == null && defaultMusicPlayer != null && !defaultMusicPlayer.IsPlaying)
			{
				var waitTime = wasPlayingMusic ?
					GameConfig.Config.GetValue<RangeValue>("audio.settings.background-music.long-pause").GetRandomFloat()
					: 3f;
				defaultMusicPlayer.Start(waitTime);
			}

			if (defaultMusicPlayer != null)
				defaultMusicPlayer.Simulate(deltaTime, unscaledTime);
		}

		public void PlayOnce(string music, Action<bool> onDone = null, bool isDefaultPlayer = false)
		{
			if (!isDefaultPlayer)
			{
				StopDefaultIfNeeded();
			}

			PlayInternal(music, false);
			// Set after PlayInternal because that call may stop the previous clip and fire the
			// previous callback; setting it first would hand this caller's callback to that stop.
			currentOnDone = onDone;
		}

		public void PlayLoop(string music)
		{
			StopDefaultIfNeeded();
			PlayInternal(music, true);
		}

		public void StopMusic(string music)
		{
			if (currentPlaying?.clipId == music)
			{
				StopCurrentMusic(false);
			}
		}

		void StopDefaultIfNeeded()
		{
			if (defaultMusicPlayer != null && defaultMusicPlayer.IsPlaying)
			{
				defaultMusicPlayer.Stop();
			}
		}

		private void PlayInternal(string music, bool loop)
		{
			var def = GetDef(music);
			if (def.clipFile == null)
			{
				return;
			}

			if (currentPlaying != null)
			{
				StopCurrentMusic(false);
			}

			currentPlaying = def;
			musicSource.volume = def.volume;
			musicSource.loop = loop;
			musicSource.clip = def.clipFile;
			musicSource.time = 0;
			musicSource.Play();

			timeToSwitch = (loop && def.loopClipFile != null) ? def.loopSwitchTime : -1;
		}

		private MusicDef GetDef(string music)
		{
			if (!musicDefs.ContainsKey(music))
			{
				// Unlisted clips get a definition cached on first request, with the default volume
				// and the field's default 30 second loop switch time.
				musicDefs[music] = new MusicDef
				{
					clipFile = ResourceLoader<AudioClip>.GetResource("Audio", string.Format(defaultFilename, music)),
					volume = defaultVolume,
					clipId = music,
					loopClipFile = ResourceLoader<AudioClip>.GetResource("Audio", string.Format(defaultFilename, music + "-loop"), true),
				};
			}

			return musicDefs[music];
		}

		private void StopCurrentMusic(bool ended)
		{
			// The callback is taken and fields cleared before invoking it, so a callback that
			// starts new music is not undone by this stop.
			var onDone = currentOnDone;

			musicSource.Stop();
			currentPlaying = null;
			currentOnDone = null;

			onDone?.Invoke(ended);
		}
	}
}
