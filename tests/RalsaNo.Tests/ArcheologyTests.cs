/*
 * Drives the archeology manager on a seeded game with an archeologist built. One test runs a dig
 * to completion and checks what it yields; the other shows that a dig stalls with no workers and
 * keeps its progress when it is deselected and selected again.
 */
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class ArcheologyTests
	{
		[Fact]
		public void ADigAtTheArcheologistYieldsItsModifiers()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			WorldSetup.Build(map, "archeologist");
			WorldSetup.AddWorkers(5);
			var manager = SystemsManager.Instance.ArcheologyManager;
			var project = TypesManager.Instance.GetByKey<ArcheologyType>("ancient-engine");

			// The archeologist widget hands this method to the selection window as its callback
			// (the window itself needs hover widget prefabs the player does not have yet).
			manager.SetSelectedProject(project);
			// The frame limit is the project's TimetoBuild plus 5; the result is not asserted
			// here, because the asserts below catch a dig that did not finish.
			WorldSetup.RunUntil(() => manager.IsProjectComplete(project), project.TimetoBuild + 5);

			Assert.Contains(project, manager.CompletedProjects);
			Assert.Null(manager.SelectedProject);
			// A base of 1 passed through the expedition-speed modifiers gives 1.5 once the
			// project's modifiers apply, compared to three decimal places.
			Assert.Equal(1.5f, StatModifiersManager.Instance.ApplyModifiers(1, null, "expedition-speed"), 3);
		}

		[Fact]
		public void ADigPausesWithoutWorkersAndKeepsItsProgressWhenStopped()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var worker = TypesManager.Instance.GetByKey<ItemType>("worker");
			// Removes every shared worker, so the dig has none when it starts.
			SystemsManager.Instance.GlobalStorageSystem.RemoveItem(worker, GameUtils.GetSharedItemCount(worker));
			WorldSetup.Build(map, "archeologist");
			var manager = SystemsManager.Instance.ArcheologyManager;
			var project = TypesManager.Instance.GetByKey<ArcheologyType>("ancient-engine");

			manager.SetSelectedProject(project);
			NewGame.RunFrames(60);
			Assert.Equal(0f, manager.Progress);

			WorldSetup.AddWorkers(1);
			NewGame.RunFrames(60);
			float progress = manager.Progress;
			Assert.True(progress > 0f);

			manager.SetSelectedProject(null);
			NewGame.RunFrames(30);
			manager.SetSelectedProject(project);
			// Selecting the project again after the stop resumes from the same progress instead of
			// restarting at 0.
			Assert.Equal(progress, manager.Progress);
			Assert.False(manager.IsProjectComplete(project));
		}
	}
}
