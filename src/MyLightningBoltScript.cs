/*
 * Draws a jagged line from source to destination on the LineRenderer, with the inner points moved
 * at random; Update redraws it whenever redrawSeconds have passed, and UpdatePositions redraws it
 * at once.
 */
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// A jagged line between two points, redrawn with new offsets every few frames.
	/// </summary>
	public class MyLightningBoltScript : MonoBehaviour
	{
		[SerializeField]
		private LineRenderer lineRenderer;
		[SerializeField]
		private int segments = 8;
		[SerializeField]
		private float jitter = 0.3f;
		[SerializeField]
		private float redrawSeconds = 0.05f;

		private Vector3 source;
		private Vector3 destination;
		private float nextRedraw;

		public void Initialize(Vector3 source, Vector3 destination)
		{
			UpdatePositions(source, destination);
		}

		public void UpdatePositions(Vector3 source, Vector3 destination)
		{
			this.source = source;
			this.destination = destination;
			Redraw();
		}

		private void Update()
		{
			if (Time.time >= nextRedraw)
			{
				Redraw();
			}
		}

		private void Redraw()
		{
			// Setting the timer here means a call to UpdatePositions also puts off the next timed
			// redraw.
			nextRedraw = Time.time + redrawSeconds;
			// With segments 8 there are nine points at t = 0, 0.125 … 1; only the inner seven get
			// jitter, so both ends stay put.
			var points = new Vector3[segments + 1];
			for (int i = 0; i <= segments; i++)
			{
				points[i] = Vector3.Lerp(source, destination, (float)i / segments);
				if (i > 0 && i < segments)
				{
					points[i] += Random.insideUnitSphere * jitter;
				}
			}
			lineRenderer.positionCount = points.Length;
			lineRenderer.SetPositions(points);
		}
	}
}
