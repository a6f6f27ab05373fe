/*
 * Flicker variant that scales one renderer's emission color by the flicker strength, treating the
 * starting color as full strength.
 */
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Flickering script for emissive lights
    /// </summary>
    public class FlickeringEmissive : FlickeringBase
    {
        [SerializeField]
        protected Renderer rend;
        
        Material mat;
        Color maxVal;

        protected override void Initialize()
        {
            // Renderer.material gives this renderer its own material instance, so other objects
            // sharing the material are unaffected.
            mat = rend.material;
            maxVal = mat.GetColor("_EmissionColor");
        }

        protected override void SetLightVal(float val)
        {
            mat.SetColor("_EmissionColor", maxVal * val);
        }
    }
}
