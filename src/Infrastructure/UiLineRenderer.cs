using UnityEngine;
using UnityEngine.UI;

namespace Infrastructure
{
	/// <summary>
	/// A straight UI line between two points.
	/// </summary>
	public class UiLineRenderer : Graphic
	{
		public Vector2 StartPoint { get; set; }
		public Vector2 EndPoint { get; set; }
	}
}
