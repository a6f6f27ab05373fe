/*
 * Flicker variant that dims several lights and emissive renderers together. Initialize records
 * each one's starting intensity or emission color, in arrays indexed in step with the serialized
 * arrays. SetLightVal then multiplies each recorded value by the same 0–1 strength.
 */
using UnityEngine;

namespace RalsaNo
{
    public class FlickeringLights : FlickeringBase
    {
        [SerializeField]
        protected Light[] lights = new Light[0];
        [SerializeField]
        protected Renderer[] emissiveRenderers;
        
        protected float[] maxIntensity;
        Material[] emissiveMats;
        Color[] maxEmissiveVals;

        protected override void Initialize()
        {
            maxIntensity = new float[lights.Length];
            for (int i = 0; i < lights.Length; i++)
                maxIntensity[i] = lights[i].intensity;

            emissiveMats = new Material[emissiveRenderers.Length];
            maxEmissiveVals = new Color[emissiveRenderers.Length];
            for(int i = 0; i < emissiveRenderers.Length; i++)
            {
                // Reading .material creates a per-renderer material copy, so only these renderers
                // change.
                emissiveMats[i] = emissiveRenderers[i].material;
                maxEmissiveVals[i] = emissiveMats[i].GetColor("_EmissionColor");
            }
        }

        protected override void SetLightVal(float val)
        {
            for (int i = 0; i < lights.Length; i++)
                lights[i].intensity = maxIntensity[i] * val;

            for (int i = 0; i < emissiveRenderers.Length; i++)
                emissiveMats[i].SetColor("_EmissionColor", maxEmissiveVals[i] * val);
        }
    }
}
