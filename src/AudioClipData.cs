/*
 * Holds one sound entry's clip, volume and pitch range, or a group of weighted sub-clips that
 * AudioDefs chooses among.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class AudioClipData
    {
        public float volume;
        public RangeValue pitch;
        public AudioClip audioFile;

        public Dictionary<AudioClipData, float> subClips = null;
        public AudioClipData[] subClipsOrdered = null;
        public int nextSubClip = -1;
    }
}
