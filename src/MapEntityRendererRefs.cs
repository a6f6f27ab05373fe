/*
 * Exposes the first of its serialized renderers as Renderer; an empty array makes that getter
 * throw.
 */
using UnityEngine;

namespace RalsaNo
{
	public class MapEntityRendererRefs : MonoBehaviour
	{
		[SerializeField]
		protected Renderer[] renderers;
		public Renderer Renderer
		{
			get { return renderers[0]; }
		}
	}
}
