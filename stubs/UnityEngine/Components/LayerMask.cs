// Stand-in for the engine's LayerMask: the built-in layer names, and a free layer from 8 up for each other name on first use (the project's own table is not here).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
		};

		/// <summary>The layer index of the name, or -1 when all 32 layers are taken.</summary>
		public static int NameToLayer(string layerName)
		{
			if (!layers.TryGetValue(layerName, out int layer))
			{
				layer = layers.Count < 29 ? layers.Count + 3 : -1;
				if (layer >= 0)
				{
					layers[layerName] = layer;
				}
			}
			return layer;
		}
	}
}
