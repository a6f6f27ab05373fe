/*
 * Applies a fog-of-war effect to the minimap camera image through a material during OnRenderImage.
 * Initialize must run first: it enables depth rendering and loads the fog and seen mask textures
 * into the material. Each frame, the effect re-checks the debug reveal flag and swaps the seen
 * mask only when that flag has changed. When there is no material, no SystemsManager, or fog is
 * switched off on the main camera, the image passes through unchanged.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MinimapCameraScript : MonoBehaviour
    {
        [NonSerialized]
        public RenderTexture fogMaskTex;
        [NonSerialized]
        public RenderTexture seenMaskTex;

        [SerializeField]
        public Material fogMat;

        private Camera myCamera;
        private bool wasRevealMap;

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (fogMat == null
                || SystemsManager.Instance == null
                || CameraScript.Instance.RemoveFogOfWar)
            {
                // do nothing
                Graphics.Blit(source, destination);
                return;
            }

            bool reveal = DebugSettings.Instance.revealMap;
            // wasRevealMap caches the last state, so the texture is set only when the flag flips.
            if (reveal != wasRevealMap)
                SetRevealMapStatus(reveal);

            fogMat.SetTexture("_MainTex", source);
            Graphics.Blit(source, destination, fogMat);
        }
        public void Initialize()
        {
            myCamera = GetComponent<Camera>();
            myCamera.depthTextureMode = DepthTextureMode.Depth;

            fogMaskTex = ResourceLoader<RenderTexture>.GetResource("Textures", "FogOfWarMask", false);
            seenMaskTex = ResourceLoader<RenderTexture>.GetResource("Textures", "FogOfWarSeenMask", false);
            
            // Without a material the fog textures are still loaded, but none are bound.
            // OnRenderImage then falls back to a plain copy.
            if (fogMat == null)
            {
                Utils.LogException("No minimap fog material set");
                return;
            }

            fogMat.SetTexture("_MaskTex", fogMaskTex);
            SetRevealMapStatus(DebugSettings.Instance.revealMap);
        }

        protected void SetRevealMapStatus(bool status)
        {
            wasRevealMap = status;
            // While the map is revealed, the seen mask is unbound.
            fogMat.SetTexture("_SeenMaskTex", wasRevealMap ? null : seenMaskTex);
        }
    }
}
