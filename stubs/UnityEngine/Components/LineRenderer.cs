// Stand-in for the engine's LineRenderer: keeps its points, widths and colours; draws nothing.
using System;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		private Vector3[] positions = new Vector3[0];

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;

		public int positionCount
		{
			get => positions.Length;
			set => Array.Resize(ref positions, value);
		}

		/// <summary>Sets the first positionCount points from the array.</summary>
		public void SetPositions(Vector3[] newPositions)
		{
			Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
		}
	}
}
