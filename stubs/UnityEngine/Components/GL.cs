// Stand-in for the engine's GL: Clear fills RenderTexture.active with a colour; leaves out immediate-mode drawing.
using System;

namespace UnityEngine
{
	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			if (clearColor && RenderTexture.active != null)
			{
				Array.Fill(RenderTexture.active.Pixels, backgroundColor);
			}
		}
	}
}
