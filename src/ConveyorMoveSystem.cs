/*
 * Moves carts along a conveyor graph by walking backwards from every node that has no exits, so
 * destinations are visited before the sources that feed them. PerformMovements seeds a queue with
 * exit-less nodes and, for each dequeued node, goes through its sources in order: a source with a
 * single exit moves its cart if allowed and is enqueued in turn. A source with several exits is
 * held in a MultiExitStatus until each of its exits has reported, then moves to one available exit
 * and re-enqueues its exits and itself. All graph access and the move itself go through the
 * InitData delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Utils = Infrastructure.Utils;

namespace RalsaNo
{
    /// Allows to find all possible steps for a conveyor mechanism.
	public class ConveyorMoveSystem<TNode>
	{
        public class InitData
        {
            public Func<IEnumerable<TNode>> getAllNodes;
			public Func<TNode, IEnumerable<TNode>> getExits;
			public Func<TNode, IEnumerable<TNode>> getSources;
			public Func<TNode, TNode, bool> canMove;
			public Action<TNode, TNode> moveCart;
        }

        public ConveyorMoveSystem(InitData initData)
        {
	        this.initData = initData;
        }

		public bool debug;
		protected InitData initData;
		public void PerformMovements()
        {
			if (debug)
				Debug.LogWarning("New movement calc");
			Queue<TNode> queue = new Queue<TNode>();
			IEnumerable<TNode> allNodes = initData.getAllNodes();
			foreach (TNode node in allNodes)
			{
				if (initData.getExits(node).IsEmpty())
					queue.Enqueue(node);
			}

			// For each destination, stores how many of its sources were handled before a
			// multi-exit source interrupted it, so the next visit resumes after that source.
			// Example: a break at index 1 stores 2, so sources 0 and 1 are skipped next time.
			Dictionary<TNode, int> queuedDestNodesToIterationCount = new Dictionary<TNode, int>();
			Dictionary<TNode, MultiExitStatus> multiOutNodes = new Dictionary<TNode, MultiExitStatus>();
			while (queue.Count > 0)
			{
				TNode node = queue.Dequeue();
				int skipAmount = queuedDestNodesToIterationCount.GetOrDefault(node, 0);

				if (debug)
					Debug.Log("Iterating " + node + ", skipping: " + skipAmount);
				int indexCounter = -1;
				foreach (TNode source in initData.getSources(node))
				{
					if (debug)
						Debug.Log("Source: " + source);

					indexCounter++;
					if (indexCounter < skipAmount)
					{
						if (debug)
							Debug.Log("Skipping");
						continue;
					}

					bool canMove = initData.canMove(source, node);
					if (!initData.getExits(source).IsSingle())
					{
						if (debug)
							Debug.Log("Source has multiple exits");
						
						HandleMultiExit(source, node, canMove, multiOutNodes, queue);
						// The destination is left unfinished here. It is enqueued again only when
						// HandleMultiExit resolves the source, and the stored count then resumes
						// after this source.
						queuedDestNodesToIterationCount[node] = indexCounter + 1;
						break;
					}

					if (canMove)
					{
						MoveCart(source, node);
						if (debug)
							Debug.Log("Moving");
					}

					queue.Enqueue(source);
				}
			}
        }

		protected void HandleMultiExit(TNode source, TNode dest, bool canMove, Dictionary<TNode, MultiExitStatus> multiExitStatuses,
			Queue<TNode> destQueue )
		{
			var entry = multiExitStatuses.GetOrAddFunc(source,
				() => new MultiExitStatus(initData.getExits(source).Count()));

			if (canMove)
				entry.availableExits.Add(dest);
			// Each call marks one exit as reported, whether or not the cart can move there. The
			// count starts at the source's total number of exits.
			entry.unmarkedExits--;

			if (debug)
				Debug.LogFormat("Available exits: {0}, Unmarked: {1}", entry.availableExits.Count, entry.unmarkedExits);

			if (entry.unmarkedExits == 0)
			{
				if (entry.availableExits.Count > 0)
				{
					// When several exits are available, the first one the HashSet yields is
					// chosen.
					MoveCart(source, entry.availableExits.First());
				}

				foreach (TNode neighbor in initData.getExits(source))
				{
					destQueue.Enqueue(neighbor);
				}
				destQueue.Enqueue(source);
			}
		}

		protected void MoveCart(TNode source, TNode dest)
		{
			initData.moveCart(source, dest);
		}

		public class MultiExitStatus
		{
			public int unmarkedExits;
			public HashSet<TNode> availableExits = new HashSet<TNode>();

			public MultiExitStatus(int unmarkedExits)
			{
				this.unmarkedExits = unmarkedExits;
			}
		}
	}
}
