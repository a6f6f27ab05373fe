/*
 * Shows one resource of a destination, with its icon and a five-step bar filled up to the amount
 * in the given colour.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class DestinationSelectResourceSlabScript : MonoBehaviour
	{
		[SerializeField]
		private WidgetDiscreteProgressBar progressBar;
		[SerializeField]
		private IconTextSlabScript resourceImage;

		public void Initialize(ItemType resource, int amount, Color color)
		{
			resourceImage.Initialize(GameUtils.CreateIconTextSlabDataFromItem(resource));
			progressBar.SetColor(color);
			progressBar.Initialize(5, amount);
		}
	}
}
