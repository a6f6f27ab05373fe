/*
 * Resolves sound names to AudioClipData. Each entry is built lazily from the "audio.clips.<name>"
 * config node on first request and then cached by name. GenClipData and GetSubClips call each
 * other, so an entry with "sub-clips" becomes a group of child entries. GetClipData then returns
 * one child per call, either by weighted random choice or in turn when "ordered" is set. A name
 * with no config node falls back to loading an audio resource of that same name at the default
 * volume.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Utils = Infrastructure.Utils;

namespace RalsaNo
{
    public class AudioDefs
    {
        protected float defaultVolume;
        protected Dictionary<string, AudioClipData> datas = new Dictionary<string, AudioClipData>();

        public AudioDefs()
        {
            defaultVolume = GameConfig.Config.GetValue<float>("audio.settings.sfx-default-volume");
        }

        public AudioClipData GetClipData(string name)
        {
            
            // An empty name or "quiet" means no sound. Returning null here makes callers skip
            // playback entirely.
            if (string.IsNullOrEmpty(name) || name == "quiet")
            {
                return null;
            }

            if (!datas.ContainsKey(name))
            {
                ConfigEntity config = GameConfig.Config.GetValueOrDefault<ConfigEntity>("audio.clips." + name);
                datas[name] = GenClipData(config, name);
            }

            AudioClipData result = datas[name];

            if (result == null)
            {
                return null;
            }
            
            // choose random sub clip
            if (result.subClips != null)
            {
                // -1 marks an unordered group, so a child is picked by its "chance" weight.
                if (result.nextSubClip < 0)
                {
                    return Utils.GetRandomByChances(result.subClips);
                }
                else
                {
                    // Ordered groups cycle through their children. With three children, successive
                    // calls return indices 0, 1, 2, 0 and so on. The cursor lives on the cached
                    // entry, so every caller asking for this name shares one sequence.
                    if (result.nextSubClip >= result.subClipsOrdered.Length)
                    {
                        result.nextSubClip = 0;
                    }

                    return result.subClipsOrdered[result.nextSubClip++];
                }
                
            }
            return result;
        }

        private AudioClipData GenClipData(ConfigEntity clipConfig, string defaultClipName)
        {
            if (clipConfig == null)
            {
                // No config node: the clip is loaded under the requested name, the volume is the
                // default, and pitch stays null, which AudioManager treats as pitch 1.
                return new AudioClipData()
                {
                    audioFile = GetClip(clipConfig, defaultClipName),
                    volume = defaultVolume
                };
            }

            Dictionary<AudioClipData, float> subClips = GetSubClips(clipConfig, out AudioClipData[] orderedSubclips);

            // A group entry carries no audioFile of its own; only its children do.
            return new AudioClipData()
            {
                audioFile = subClips == null ? GetClip(clipConfig, defaultClipName) : null,
                volume = clipConfig.GetValueOrDefault<float>("volume", defaultVolume),
                pitch = clipConfig.GetValueOrDefault<RangeValue>("pitch"),
                subClips = subClips,
                subClipsOrdered = orderedSubclips,
                nextSubClip = clipConfig.GetValueOrDefault<bool>("ordered") ? 0 : -1
            };
        }

        private Dictionary<AudioClipData, float> GetSubClips(ConfigEntity clipConfig, out AudioClipData[] orderedSubclips)
        {
            ConfigEntity subClips = clipConfig.GetValueOrDefault<ConfigEntity>("sub-clips");
            if (subClips == null)
            {
                orderedSubclips = null;
                return null;
            }

            Dictionary<AudioClipData, float> clipsMap = new Dictionary<AudioClipData, float>();
            int arrayIndex = 0;
            // The children are counted first so the ordered array can be sized before they are
            // enumerated a second time to fill it.
            orderedSubclips = new AudioClipData[subClips.GetChildEntities().Count()];
            foreach (ConfigEntity subClip in subClips.GetChildEntities())
            {
                // Children get no default name, so a child without a "clip" key ends up with a
                // null clip.
                AudioClipData subClipData = GenClipData(subClip, null);
                // A child without "chance" gets weight 1.
                clipsMap[subClipData] = subClip.GetValueOrDefault("chance", 1f);

                orderedSubclips[arrayIndex] = subClipData;
                arrayIndex++;
            }

            return clipsMap;
        }

        private AudioClip GetClip(ConfigEntity clipConfig, string defaultClipName)
        {
            // A "clip" key in config takes precedence; otherwise the requested name is used. Clips
            // are loaded from the "Audio" resource folder.
            string clip = clipConfig?.GetValueOrDefault<string>("clip", defaultClipName) ?? defaultClipName;

            if (string.IsNullOrEmpty(clip) || clip == "quiet")
            {
                return null;
            }

            return ResourceLoader<AudioClip>.GetResource("Audio", clip, false);
        }
    }
}
