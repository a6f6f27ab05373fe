/*
 * Tints one or more lights to the colour set for the biome of the displayed map, and can also set
 * their intensity. The Start coroutine checks that the biome and colour arrays match in length and
 * falls back to the first Light on this object when none are assigned. It then polls once per
 * frame until a biome key is available and applies the matching entry.
 */
using UnityEngine;
using System.Collections;
using Infrastructure;
using System.Linq;

namespace RalsaNo
{
    /// <summary>
    /// biomes, colors and intensities are parallel arrays: entry i of each belongs to the same
    /// biome.
    /// </summary>
    public class BiomeSpecificLight : MonoBehaviour
    {
        [SerializeField]
        protected Light[] lights = new Light[0];

        [SerializeField]
        protected string[] biomes = new string[0];

        [SerializeField]
        protected Color[] colors = new Color[0];

        [SerializeField]
        protected float[] intensities = new float[0];

        [SerializeField]
        protected bool contorlIntensity = false;

        IEnumerator Start()
        {
            // Only colors is checked against biomes. If intensities is shorter, the missing
            // indices leave intensity untouched (see the length check below).
            if (biomes.Length != colors.Length)
            {
                Utils.LogException("BiomeSpecificLight biome list and colors list do not match");
                yield break;
            }
            if (lights.Length == 0)
            {
                var l = GetComponents<Light>().FirstOrDefault();
                if (l == null)
                {
                    Debug.Log("No lights found for BiomeSpecificLight on object " + name+ " with parent "+transform.parent?.name);
                    yield break;
                }
                lights = new[] { l };
            }
            var curBiome = MapScript.DisplayedMapInstance?.Map?.GenParams?.biome?.Key;
            // Waits as many frames as needed while any link in the chain is null or the key is
            // empty, logging once per frame.
            while (string.IsNullOrEmpty(curBiome))
            {
                yield return null;
                curBiome = MapScript.DisplayedMapInstance?.Map?.GenParams?.biome?.Key;
                Debug.Log("Waiting for map biome to be set.");
            }
            // Every matching entry is applied in order, so if a biome key appears twice, the later
            // colour wins.
            for (var i = 0; i < biomes.Length; i++)
            {
                if (biomes[i] == curBiome)
                {
                    var clr = colors[i];
                    foreach (var l in lights)
                    {
                        l.color = clr;
                        if (contorlIntensity && intensities.Length > i)
                        {
                            l.intensity = intensities[i];
                        }
                    }
                }
            }
        }
    }
}
