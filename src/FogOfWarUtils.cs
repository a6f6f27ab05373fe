/*
 * Reads and copies fog-of-war vision textures. A world position maps to UV by dividing it by the
 * world size, and it counts as visible when the bilinearly sampled red channel exceeds
 * MinVisibilityForUnits. The two copy helpers move pixels between a Texture2D and a RenderTexture.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public static class FogOfWarUtils
	{
		//assuming R = alpha!
		public static readonly float MinVisibilityForUnits = .51f;
		
		public static float GetVisibilityFromVisionTexture(Texture2D visionTexture, float u, float v)
		{
			return visionTexture.GetPixelBilinear(u,v).r;
		}
		
		public static bool IsVisible(Texture2D visionTexture, WorldPosition pos, WorldPosition worldSize)
		{
			return GetVisibilityFromVisionTexture(visionTexture, pos.x / worldSize.x, pos.y / worldSize.y) > MinVisibilityForUnits;
		}
		
		public static void GetWorldUv(WorldPosition pos, WorldPosition worldSize, out float u, out float v)
		{
			u = pos.x / worldSize.x;
			v = pos.y / worldSize.y;
		}
		
		public static void UpdateTextureFromRenderTexture(Texture2D tex, RenderTexture renderTex)
		{
			// ReadPixels reads from the active render texture, so that texture must be set first.
			// Apply uploads the read pixels, and the active target is reset afterwards.
			RenderTexture.active = renderTex;

			tex.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);
			tex.Apply();

			RenderTexture.active = null;
		}
		
		public static void UpdateRenderTextureFromTexture(RenderTexture renderTex, Texture2D tex)
		{
			RenderTexture.active = renderTex;
			Graphics.Blit(tex, renderTex);
			RenderTexture.active = null;
		}
	}
}
