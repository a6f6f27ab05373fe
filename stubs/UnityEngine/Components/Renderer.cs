// Stand-in for the engine's Renderer: keeps its materials, sorting and shadow settings; draws nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material shared;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

		public Material sharedMaterial
		{
			get => shared;
			set => shared = value;
		}

		/// <summary>This renderer's own copy of its material, made on first use as the engine does.</summary>
		public Material material
		{
			get
			{
				if (shared != null && !ReferenceEquals(shared.instanceFor, this))
				{
					shared = new Material(shared) { instanceFor = this };
				}
				return shared;
			}
			set => sharedMaterial = value;
		}
	}
}
