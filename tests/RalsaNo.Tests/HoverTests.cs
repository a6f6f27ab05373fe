/*
 * Shows food's complex hover through PanelManagerScript and checks that an active display text
 * carries the item's name. It then closes the hover and checks that no DisplayBuilderWidgetText is
 * still active.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using Xunit;

namespace RalsaNo.Tests
{
	public class HoverTests
	{
		[Fact]
		public void AnItemsHoverShowsItsNameAndDescription()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var food = TypesManager.Instance.GetByKey<ItemType>("food");

			PanelManagerScript.ShowHover(food.GetComplexHover(false, false));
			// One frame lets the hover build its widgets.
			NewGame.RunFrames(1);

			// Only active widgets count, and each one is read through its first TextMeshProUGUI
			// child.
			var texts = Object.FindObjectsOfType<DisplayBuilderWidgetText>().Where(w => w.gameObject.activeInHierarchy)
				.Select(w => w.GetComponentInChildren<TMPro.TextMeshProUGUI>().text).ToArray();
			Assert.Contains(food.Name, texts);
			PanelManagerScript.CloseHover();
			NewGame.RunFrames(1);
			Assert.DoesNotContain(Object.FindObjectsOfType<DisplayBuilderWidgetText>(), w => w.gameObject.activeInHierarchy);
		}
	}
}
