/*
 * Background music scheduler run as a hand-stepped iterator: each Simulate call advances
 * mainRoutine once. The constructor picks one music set word from config and collects clips named
 * word1, word2 and so on for as long as matching config paths exist. MainRoutine then loops
 * forever, playing random sets of those clips with short pauses between songs, a long pause after
 * each set, and a biome track every few sets. RunSubRoutine temporarily swaps mainRoutine for a
 * wrapper that steps a sub-routine and restores the main routine when it finishes. Nothing happens
 * until Start is called; Stop ends the current track and drops the routine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class DefaultMusicPlayer
    {
        private MusicManager musicManager;
        
        private float unscaledTime;

        private IEnumerator mainRoutine;

        RandomSelectionWithMemory<int> musicSelector;

        private string[] clips;

        private RangeValue shortPause;
        private RangeValue longPause;
        private RangeValue songCountPerSet;

        private RangeValue biomeMusicAfterIterations;
        private int iterationsUntilBiome;

        public DefaultMusicPlayer(MusicManager musicManager)
        {
            this.musicManager = musicManager;
            
            
            ConfigEntity config = GameConfig.Config.GetChild("audio.settings.background-music");;
            string musicSetWord = Infrastructure.Utils.GetRandomElement<string>(config.ParseSet("clip-name"));

            List<string> clipsList = new List<string>();
            // Collection stops at the first missing number. For example, with paths word1 to word3
            // present and word4 absent, there are three clips.
            for (int i = 1; GameConfig.Config.HasPath("audio.music-clips." + musicSetWord + i); i++)
            {
                clipsList.Add(musicSetWord + i);
            }

            clips = clipsList.ToArray();
            
            // The keys are the clip indices, all with equal weight 1.
            musicSelector = new RandomSelectionWithMemory<int>(
                clipsList.ToDictionary(
                    x => clipsList.IndexOf(x),
                    x => 1f),
                0.33f);
            
            shortPause = config.GetValue<RangeValue>("short-pause");
            longPause = config.GetValue<RangeValue>("long-pause");
            songCountPerSet = config.GetValue<RangeValue>("set-size");

            biomeMusicAfterIterations = config.GetValue<RangeValue>("play-biome-music-after");
            // The first biome track comes after a random number of sets taken from
            // "play-biome-music-first"; later gaps come from "play-biome-music-after".
            iterationsUntilBiome = config.GetValue<RangeValue>("play-biome-music-first").GetRandomInt();
        }

        public bool IsPlaying => mainRoutine != null;
        
        public void Start(float startPause)
        {
            // Start main routine after delay
            mainRoutine = MainRoutine(startPause);
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            this.unscaledTime = unscaledTime;
            
            // Before Start or after Stop, mainRoutine is null and this call does nothing.
            mainRoutine?.MoveNext();
        }

        /// <summary>
        /// Kept across sets so that a new set never repeats the song that ended the previous one.
        /// </summary>
        int lastMusicIndex = -1;
        public void Stop()
        {
            if (currentPlayingClip != null)
            {
                musicManager.StopMusic(currentPlayingClip);
                currentPlayingClip = null;
            }
            mainRoutine = null;
        }

        /// <summary>
        /// The sub-routine's first step runs immediately. The caller then yields, and later
        /// Simulate calls step the wrapper. When the sub-routine ends, the wrapper restores the
        /// main routine and advances it in the same call, so MainRoutine resumes just past the
        /// yield that follows its RunSubRoutine call.
        /// </summary>
        private void RunSubRoutine(IEnumerator subRoutine)
        {
            IEnumerator result = RunSubRoutineInternal(subRoutine, mainRoutine);
            mainRoutine = result;
            result.MoveNext();
        }

        private IEnumerator RunSubRoutineInternal(IEnumerator subRoutine, IEnumerator routineToReturn)
        {
            while (subRoutine.MoveNext())
            {
                yield return null;
            }

            mainRoutine = routineToReturn;
            mainRoutine.MoveNext();
        }

        string currentPlayingClip;
        private IEnumerator MainRoutine(float initialPause)
        {
            // Wait one frame to allow for any pre-routine work to be done
            yield return null;

            // Perform initial pause
            if (initialPause > 0)
            {
                RunSubRoutine(PauseRoutine(initialPause));
                yield return null;
            }
            
            while (true) // Main play loop; will repeat indefinitely
            {
                var clips = GetRandomClipList();
                // The counter drops once per set. Starting at 2, the biome track plays after the
                // second set's long pause.
                iterationsUntilBiome--;
                // Play all songs
                while (clips.Count > 0)
                {
                    // Get next clip name
                    string clip = clips.Dequeue();
                    
                    //Play clip
                    RunSubRoutine(PlayClipAndWait(clip));
                    yield return null;
                    
                    // short pause
                    RunSubRoutine(PauseRoutine(shortPause.GetRandomFloat()));
                    yield return null;
                }

                // long pause
                RunSubRoutine(PauseRoutine(longPause.GetRandomFloat()));
                yield return null;
                
                // Play biome music
                if (iterationsUntilBiome <= 0)
                {
                    string clip = GetBiomeClip();
                    // If the biome has no music, the counter is not reset, so the check repeats
                    // after every following set.
                    if (!string.IsNullOrEmpty(clip))
                    {
                        RunSubRoutine(PlayClipAndWait(clip));
                        yield return null;

                        iterationsUntilBiome = biomeMusicAfterIterations.GetRandomInt();
                        RunSubRoutine(PauseRoutine(longPause.GetRandomFloat()));
                        yield return null;
                    }
                }
            }
        }

        private string GetBiomeClip()
        {
            // Reads the current map's biome, so a map must be loaded when this runs.
            return MapInstance.CurrentMap.GenParams.biome.BiomeMusic;
        }

        /// <summary>
        /// Each step subtracts the unscaledTime value last passed to Simulate. With time 3 and 0.5
        /// passed on every call, the pause lasts six steps.
        /// </summary>
        private IEnumerator PauseRoutine(float time)
        {
            while (time > 0)
            {
                time -= unscaledTime;
                yield return null;
            }
        }

        private IEnumerator PlayClipAndWait(string clip)
        {
            bool complete = false;
            // Recording the clip lets Stop halt it; the completion callback clears the record and
            // ends the wait.
            this.currentPlayingClip = clip;
            musicManager.PlayOnce(clip, (ended) =>
            {
                complete = true;
                currentPlayingClip = null;
            }, true);

            while (!complete)
            {
                yield return null;
            }
        }

        private Queue<string> GetRandomClipList()
        {
            Queue<string> clipsToPlay = new Queue<string>();

            HashSet<int> selectedInSet = new HashSet<int>();
            int songCount = songCountPerSet.GetRandomInt();

            // Capping at clips.Length - 1 keeps at least one index available even after excluding
            // lastMusicIndex and the songs already picked. For example, with 4 clips and a roll of
            // 6, three songs are picked. With a single clip the set is empty.
            if (songCount >= clips.Length)
            {
                songCount = clips.Length - 1;
            }
            
            for (int i = 0; i < songCount; i++)
            {
                int index = musicSelector.GetRandomKey(x => x != lastMusicIndex && !selectedInSet.Contains(x));

                lastMusicIndex = index;
                selectedInSet.Add(index);
                
                clipsToPlay.Enqueue(clips[index]);
            }

            return clipsToPlay;
        }
    }
}
