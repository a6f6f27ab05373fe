/*
 * Hosts the research tree as a graph of nodes from ResearchGraphBuilder, where clicking a node
 * queues that research. Initialize sets the static Instance, creates the info helper once and
 * subscribes to research completion, which refreshes the nodes. The graph is built lazily by
 * RefreshDisplay or RefreshGraph, and ForceRecreateGraph drops the builder so the next refresh
 * rebuilds the graph from scratch. DoTrailer is an endless coroutine that scrolls the contents
 * left and completes research in random batches.
 */
using System.Collections;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Window to display the research tree, with the research slots as nodes
	/// </summary>
	public class ResearchWindowScript : WindowPanelBaseScript
	{
		public static ResearchWindowScript Instance { get; protected set; }
		
		[SerializeField] protected ResearchGraphScript graph;
		[SerializeField] protected GameObject infoObj;
		[SerializeField] protected DisplayBuilderScript infoDisplayBuilder;
		[SerializeField] protected RectTransform contentsTransform;

		protected ResearchManager researchManager;
		protected ResearchGraphBuilder graphBuilder;

		protected ResearchInfoDisplayHelper selectedDisplayHelper;

		public void Initialize(ResearchManager researchManager)
		{
			Instance = this;
			Initialize(TextUtils.GetText("windows.research.title"));
			this.researchManager = researchManager;
			// Created once and reused, with RefreshDisplay as its redraw callback.
			if (selectedDisplayHelper == null)
			{
				selectedDisplayHelper = new ResearchInfoDisplayHelper(researchManager, RefreshDisplay);
			}

			// Each Initialize call keeps a single handler on onResearchComplete.
			PubsubManager.Instance.onResearchComplete -= OnResearchComplete;
			PubsubManager.Instance.onResearchComplete += OnResearchComplete;
		}

		private void OnDestroy()
		{
			if (PubsubManager.InstanceWithoutCreate != null)
			{
				PubsubManager.InstanceWithoutCreate.onResearchComplete -= OnResearchComplete;
			}
		}

		public override void Open()
		{
			base.Open();
			GameUtils.ActivateTutorial("research-screen");

			graph.ResetVisibility();
		}

		private IEnumerator StartOptimization()
		{
			// Sizing waits until the window is active, then two more frames, then checks it is
			// still active, so the switch to static size happens on a visible layout.
			while (!gameObject.activeInHierarchy)
			{
				yield return null;
			}

			yield return null;
			yield return null;
			while (!gameObject.activeInHierarchy)
			{
				yield return null;
			}
			
			graph.SetStaticSize();
		}

		public void RecreateGraph()
		{
			if (graphBuilder == null)
			{
				// A fresh builder is used as constructed; an existing one is asked to rebuild its
				// nodes.
				graphBuilder = new ResearchGraphBuilder();
			}
			else
			{
				graphBuilder.RecreateGraph();
			}

			graph.SetDynamicSize();
			graph.Initialize(graphBuilder.Nodes, SelectSubject);
			// Started on CoroutineRunner instead of this object, because Unity can't start a
			// coroutine on an inactive object and this one may be hidden.
			CoroutineRunner.Instance.StartCoroutine(StartOptimization());
		}


		public void RefreshGraph()
		{
			if (graphBuilder == null)
			{
				RecreateGraph();
				return;
			}

			graphBuilder.RecreateGraph();
			// Reuses the existing graph and only updates its nodes instead of initializing it
			// again.
			graph.RefreshNodes(graphBuilder.Nodes);
		}

		public IEnumerator DoTrailer()
		{
			float delay = 0.6f;
			float startDelay = 1f;
			float scrollSpeed = 250f;
			float scrollDelay = 0.75f;
			RangeValue researchPerBatch = new RangeValue(2, 3);

			
			float time = 0;
			// Waits startDelay seconds of unscaled time before the batches begin.
			while (time < startDelay)
			{
				time += TimeManager.UnscaledDeltaTime;
				if (scrollDelay <= 0)
				{
					contentsTransform.anchoredPosition += Vector2.left * TimeManager.UnscaledDeltaTime * scrollSpeed;
				}
				yield return null;
			}
			
			float scrollTime = 0;
			// Starting at delay makes the first batch fire on the first pass of the loop.
			time = delay;
			
			while (true)
			{
				time += TimeManager.UnscaledDeltaTime;
				scrollTime += TimeManager.UnscaledDeltaTime;
				// Scrolling starts after scrollDelay (0.75 s) and moves left at 250 units per
				// second of unscaled time.
				if (scrollTime >= scrollDelay)
				{
					contentsTransform.anchoredPosition += Vector2.left * TimeManager.UnscaledDeltaTime * scrollSpeed;
				}
				yield return null;
				
				if (time >= delay)
				{
					int count = researchPerBatch.GetRandomInt();
					for (int i = 0; i < count; i++)
					{
						// Recomputed for each completion, since finishing one research can meet
						// the prerequisites of others.
						var available = ResearchType.AllNonHidden.Where(x => x.IsUnlocked && !x.Special && researchManager.ArePrereqsMet(x) && !researchManager.IsResearchComplete(x)).ToList();
						if (available.IsEmpty())
						{
							break;
						}

						// Picks only from the leftmost available column and the one after it, e.g.
						// lowest x 3 allows columns 3 and 4, so completions sweep left to right.
						int lowestAvailable = available.OrderBy(x => x.Position.x).First().Position.x;
						ResearchType researchType = Utils.GetRandomElement(available.Where(x => x.Position.x <= lowestAvailable + 1).ToList());
						researchManager.CompleteResearch(researchType);
					}

					// The loop never exits on its own; the caller has to stop the coroutine.
					time = 0;
				}
			}
		}


		public void ForceRecreateGraph()
		{
			graphBuilder = null;
		}

		protected override void RefreshDisplay()
		{
			base.RefreshDisplay();
			if (graphBuilder == null)
			{
				RecreateGraph();
			}

			RefreshSelected();
		}

		protected void RefreshSelected()
		{
		}

		protected void SelectSubject(ResearchType subject)
		{
			// Clicks on completed research are ignored.
			if (researchManager.IsResearchComplete(subject))
			{
				return;
			}

			// Holding the AddToQueue key appends the subject to the queue; otherwise SetQueue is
			// used.
			if (InputManager.Instance.IsKeyHeld(KeyId.AddToQueue))
			{
				researchManager.AddToQueue(subject);
				return;
			}
			researchManager.SetQueue(subject);
		}

		protected void OnResearchComplete(ResearchType subject)
		{
			RefreshGraph();
		}
	}
}
