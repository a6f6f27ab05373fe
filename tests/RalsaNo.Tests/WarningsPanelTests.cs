/*
 * A warning about an attack on the command centre is checked to show as a single building-attacked
 * slab in the HUD warnings panel.
 */
using System.Linq;
using RalsaNo;
using UnityEngine;
using Xunit;

namespace RalsaNo.Tests
{
	public class WarningsPanelTests
	{
		[Fact]
		public void AnAttackOnTheCityShowsItsWarningSlabInTheHud()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);

			SystemsManager.Instance.warningsSystem.DoWarnOnAttack(Defence.CommandCenter(map).Attackable);
			// Three frames let the panel create its slab.
			NewGame.RunFrames(3);

			var panel = Object.FindObjectsOfType<WarningsPanelScript>().Single();
			var slab = Assert.Single(panel.GetComponentsInChildren<WarningSlabScript>());
			Assert.Equal("building-attacked", slab.WarningData.Key);
		}
	}
}
