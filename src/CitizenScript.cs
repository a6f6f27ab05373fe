/*
 * Gives each citizen, on Awake, a random material and possibly a random prop from the city map's
 * CitizenDisplayManager.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class CitizenScript : MonoBehaviour
	{
		[SerializeField]
		protected Transform[] propPlaceholders;
		[SerializeField]
		protected Renderer citizenRenderer;

		private void Awake()
		{
			CitizenDisplayManager citizenDisplayManager = SystemsManager.Instance.MapManager.CityMap.CitizenDisplayManager;
			Material mat = citizenDisplayManager.GetRandomMaterial(citizenRenderer);
			citizenRenderer.material = mat;

			// The manager also picks the placeholder index, so that index must fall within
			// propPlaceholders; a null prop means the citizen gets none.
			citizenDisplayManager.GetRandomPropAndPlaceholder(out GameObject randomProp, out int randomIndex);
			if (randomProp != null)
			{
				Utils.InstantiateChild(randomProp, propPlaceholders[randomIndex]);
			}
		}
	}
}
