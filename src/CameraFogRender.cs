/*
 * Applies a fog-of-war image effect to a camera's output. Each DoBlit gives the fog material the
 * source image, the camera position and four world-space rays to the far-plane corners, then blits
 * through it. If there is no material, no SystemsManager, or fog is removed, it copies the image
 * unchanged instead. A separate seen-mask render texture records explored area. It can be restored
 * from bytes put in the static loadedSeenTexBytes before construction, read back as JPG bytes with
 * GetSeenTexture, or cleared. The debug reveal-map setting unbinds the seen mask from the
 * material.
 */
using System;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class CameraFogRender
    {

        /// <summary>
        /// Consumed and cleared by the next instance constructed, so saved bytes are loaded once.
        /// </summary>
        public static byte[] loadedSeenTexBytes = null;

        public RenderTexture VisionRenderTexture => fogMaskTex;

        private Camera myCamera;
        private CameraScript cameraScript;

        private bool wasRevealMap;

        private Material fogMat;
        private RenderTexture fogMaskTex;
        private RenderTexture seenMaskTex;

        private Texture2D loadedTexture;

        public CameraFogRender(Camera myCamera, CameraScript cameraScript)
        {
            this.myCamera = myCamera;
            this.cameraScript = cameraScript;
            
            fogMat = ResourceLoader<Material>.GetResource("Materials", "FogOfWarMat", false);
            fogMaskTex = ResourceLoader<RenderTexture>.GetResource("Textures", "FogOfWarMask", false);
            seenMaskTex = ResourceLoader<RenderTexture>.GetResource("Textures", "FogOfWarSeenMask", false);
            myCamera.depthTextureMode = DepthTextureMode.Depth;

            // A copy, so the textures and vectors set on it below do not change the shared
            // material asset.
            fogMat = fogMat == null ? null : new Material(fogMat);

            if (fogMat == null)
            {
                Utils.LogException("No fog material set");
                // Returns before binding textures or loading saved bytes; DoBlit then passes the
                // image through unchanged.
                return;
            }

            fogMat.SetTexture("_MaskTex", fogMaskTex);
            SetRevealMapStatus(DebugSettings.Instance.revealMap);
            if (loadedSeenTexBytes != null)
            {
                loadedTexture = new Texture2D(seenMaskTex.width, seenMaskTex.height);
                // LoadImage decodes PNG or JPG data and may resize the texture to the image's
                // size.
                loadedTexture.LoadImage(loadedSeenTexBytes);
                loadedSeenTexBytes = null;

                RenderTexture.active = seenMaskTex;

                Graphics.Blit(loadedTexture, seenMaskTex);
                RenderTexture.active = null;
            }
        }

        public void DoBlit(RenderTexture source, RenderTexture destination)
        {
            if (fogMat == null || SystemsManager.Instance == null || cameraScript.RemoveFogOfWar)
            {
                Graphics.Blit(source, destination);
                return;
            }

            fogMat.SetTexture("_MainTex", source);

            float camFar = myCamera.farClipPlane;
            float camFov = myCamera.fieldOfView;
            float camAspect = myCamera.aspect;

            // fieldOfView is vertical, so the horizontal half-extent is scaled by aspect.
            float fovWHalf = camFov * 0.5f;

            Vector3 toRight = myCamera.transform.right * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * camAspect;
            Vector3 toTop = myCamera.transform.up * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);

            Vector3 topLeft = (myCamera.transform.forward - toRight + toTop);
            // Every corner vector has this same length, so scaling each normalized corner by it
            // gives corner times far, at distance far along forward. Example: fov 60 and aspect
            // 16/9 give tan 30 ≈ 0.577, a right offset of ≈ 1.026 and a length of ≈ 1.545; with
            // far 100 that is 154.5.
            float camScale = topLeft.magnitude * camFar;

            topLeft.Normalize();
            topLeft *= camScale;

            Vector3 topRight = (myCamera.transform.forward + toRight + toTop);
            topRight.Normalize();
            topRight *= camScale;

            Vector3 bottomRight = (myCamera.transform.forward + toRight - toTop);
            bottomRight.Normalize();
            bottomRight *= camScale;

            Vector3 bottomLeft = (myCamera.transform.forward - toRight - toTop);
            bottomLeft.Normalize();
            bottomLeft *= camScale;

            fogMat.SetVector("_TopLeft", (Vector4) topLeft);
            fogMat.SetVector("_TopRight", (Vector4) topRight);
            fogMat.SetVector("_BotLeft", (Vector4) bottomLeft);
            fogMat.SetVector("_BotRight", (Vector4) bottomRight);
            fogMat.SetVector("_CameraWorldPos", myCamera.transform.position);

            bool revealMap = DebugSettings.Instance.revealMap;

            // Rebinds the seen mask only when the debug setting has changed since the last call.
            if (revealMap != wasRevealMap)
            {
                SetRevealMapStatus(revealMap);
            }

            Graphics.Blit(source, destination, fogMat);
        }

        public byte[] GetSeenTexture()
        {
            if (loadedTexture != null)
            {
                // The previous texture is destroyed before a new one replaces it.
                UnityEngine.Object.Destroy(loadedTexture);
            }
            loadedTexture = new Texture2D(seenMaskTex.width, seenMaskTex.height);
            FogOfWarUtils.UpdateTextureFromRenderTexture(loadedTexture, seenMaskTex);
            
            // This JPG output can be fed back in through loadedSeenTexBytes, since LoadImage
            // accepts it.
            return loadedTexture.EncodeToJPG();
        }

        public void SetMapSize(GridPosition size)
        {
            fogMat.SetVector("_WorldSize", size.ToWorldPosition().ToVector2());
        }

        public void ClearSeen()
        {
            var oldRT = RenderTexture.active;
            // The previous active target is saved and restored, so other rendering keeps its
            // target.
            RenderTexture.active = seenMaskTex;
            GL.Clear(true, true, Color.black);
            RenderTexture.active = oldRT;
        }

        public void DisplayMapChanged(MapInstance map)
        {
            SetMapSize(map.Size);
        }
        protected void SetRevealMapStatus(bool status)
        {
            wasRevealMap = status;
            // Binding null unbinds the seen mask while revealing; wasRevealMap records the state
            // that DoBlit compares against.
            fogMat.SetTexture("_SeenMaskTex", wasRevealMap ? null : seenMaskTex);
        }
    }
}
