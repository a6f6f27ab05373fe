/*
 * Builds a grid road network and moves colored packets over it step by step. Road cells form a
 * square border plus a middle cross, with entry points one cell outside the border; each cell
 * becomes directed nodes, one per adjacent road cell plus an end node at entry points, linked into
 * a graph that forbids U-turns. Pressing C routes a packet from each entry point to another by
 * breadth-first search, and pressing Space advances every packet one node. Packets that would
 * share a node are paused with everything queued behind them. Coroutines animate the moves, and a
 * new step waits until all of them end.
 */
using Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Infrastructure.Utils;
using static Infrastructure.ExtensionUtils;

namespace RalsaNo
{
	public class TestTransportNetwork : MonoBehaviour
	{
		/// <summary>
		/// Roads lie on rows and columns 0, mapSize / 2 and mapSize; with 4 that is x or y in {0,
		/// 2, 4}.
		/// </summary>
		public int mapSize = 4;
		public float speed = 5.0f;
		public GameObject transportItemPrefab;
		public Renderer roadTilePrefab;

		#region variables

		private List<TransportItem> items = new List<TransportItem>();
		/// <summary>
		/// Holds packets still travelling; items are removed on reaching their target, while their
		/// GameObjects are destroyed by the movement coroutine.
		/// </summary>
		private Dictionary<TransportItem, GameObject> objects = new Dictionary<TransportItem, GameObject>();

		#endregion


		// instead of making mapsize then add x, y
		// we should use pocket universe ways, dynamically modifying the map

		private HashSet<GridPosition> roads;

		// List of every node in the graph
		private List<TransportNode> graphNodes;

		// used to create graph and reconstruct optimal route
		private Dictionary<GridPosition, List<TransportNode>> roadToNodes;

		// used to reduce the search space (can immediately reject some possible combos)
		private Dictionary<TransportNode, List<TransportNode>> directedGraph;

		// used to reverse-generate packets at road limits
		private HashSet<GridPosition> entryPoints;

		/// <summary>
		/// One directed step from position to the adjacent cell next; a next of GridPosition.NA
		/// marks the end node of an entry point.
		/// </summary>
		public class TransportNode
		{
			public GridPosition position;
			public GridPosition next;
			public Vector3 direction;

			public TransportNode(GridPosition position, GridPosition next)
			{
				this.position = position;
				this.next = next;
				if (next != GridPosition.NA)
				{
					// Grid y maps to world z, so (2,0) -> (2,1) gives a direction of (0,0,1).
					direction = new Vector3(next.x - position.x, 0, next.y - position.y);
				}
				else
				{
					// End nodes have no step, so they face straight up.
					direction = Vector3.up;
				}
			}

			public override string ToString()
			{
				return $"{position} -> {next}";
			}
		}

		/// <summary>
		/// Follows a route one node per MoveNext: currentNode is the step leaving position and
		/// nextNode the step after it.
		/// </summary>
		public class TransportItem
		{
			public GridPosition destination;
			public GridPosition position;
			public Queue<TransportNode> route;
			public TransportNode currentNode;
			public TransportNode nextNode;
			public Color color;
			public Vector3 direction;

			public bool AtTarget
			{
				get => position == destination;
			}

			public TransportItem(GridPosition position, GridPosition destination, Queue<TransportNode> route)
			{
				this.destination = destination;
				this.position = position;
				this.route = route;
				// The route needs at least two nodes, because Dequeue and then Peek are taken from
				// it.
				currentNode = route.Dequeue();
				nextNode = route.Peek();
			}

			public void MoveNext()
			{
				if (currentNode == null)
				{
					Debug.LogError("No route left!");
					return;
				}
				if (currentNode.next == GridPosition.NA)
				{
					Debug.LogError("No next!");
					return;
				}
				// Position jumps to the current step's target and the following node becomes
				// current; when the end node becomes current, position equals destination and
				// nextNode turns null.
				position = currentNode.next;
				currentNode = route.Dequeue();
				nextNode = route.Count == 0 ? null : route.Peek();
			}
		}

		void Start()
		{
			BuildMap();
		}


		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Space))
			{
				Simulate();
			}

			if (Input.GetKeyDown(KeyCode.C))
			{
				CreatePackets();
			}
		}

		private void CreatePackets()
		{
			// Each entry point spawns at most one packet; when the random pick equals start, that
			// entry point is skipped.
			foreach (GridPosition start in entryPoints)
			{
				GridPosition end = GetNonRecurringRandom(entryPoints, new GridPosition[] { start, entryPoints.First() });
				if (start == end)
				{
					continue;
				}
				Queue<TransportNode> route = CalculateRoute(start, end);
				TransportItem item = new TransportItem(start, end, route);

				GameObject packet = Instantiate(transportItemPrefab);
				packet.transform.localScale = transportItemPrefab.transform.localScale;
				Renderer[] renderers = packet.GetComponentsInChildren<Renderer>();
				foreach (Renderer renderer in renderers)
				{
					// Packets take their destination's color, so they match the tile where they
					// will leave.
					renderer.material.color = GetTileColor(item.destination);
				}
				objects[item] = packet;
				// The new packet is placed without animation, facing its first step.
				DisplayItem(packet, item, false);
			}
		}

		/// <summary>
		/// Walk blocker sequences
		/// 
		/// Decouple route calculation and simulation
		/// 
		/// Can't stack items
		/// </summary>
		private void Simulate()
		{
			// Steps are refused while any movement coroutine runs, so one step's animation
			// finishes before positions change again.
			if (activeCoroutines > 0)
			{
				return;
			}
			// Groups items by the node they want to take next; a node wanted by two or more items
			// becomes blocked.
			Dictionary<TransportNode, List<TransportItem>> nodeToPacket = new Dictionary<TransportNode, List<TransportItem>>();

			HashSet<TransportNode> blockedTargets = new HashSet<TransportNode>();
			HashSet<TransportItem> pausedItems = new HashSet<TransportItem>();

			foreach (var kvp in objects)
			{
				TransportItem item = kvp.Key;
				GameObject packet = kvp.Value;
				TransportNode next = item.nextNode;
				if (next == null)
				{
					continue;
				}
				List<TransportItem> value = nodeToPacket.GetOrAddNew(next);
				value.Add(item);
				if (value.Count > 1)
				{
					blockedTargets.Add(next);
				}
			}

			// In each blocked list the first item keeps its move and every later one is paused. A
			// search then walks backward: items whose next node is a paused item's current node
			// would land on its cell, so they pause too, and so on up the chain. For example, if P
			// and Q both want N, Q waits, and so do R behind Q and S behind R. The scan of a list
			// ends at an item already standing on the blocked node.
			foreach (TransportNode blockedNode in blockedTargets) // we could have a flag to tell us if any have changed
			{
				bool isFirst = true;
				foreach (TransportItem item in nodeToPacket[blockedNode])
				{
					if (isFirst)
					{
						isFirst = false;
						continue;
					}

					Queue<TransportNode> remaining = new Queue<TransportNode>();
					remaining.Enqueue(item.currentNode);
					pausedItems.Add(item);

					while (remaining.Count > 0)
					{
						TransportNode node = remaining.Dequeue();
						if (nodeToPacket.ContainsKey(node))
						{
							foreach (TransportItem i in nodeToPacket[node])
							{
								pausedItems.Add(i);

								if (i.currentNode == blockedNode)
								{
									break;
								}
								else
								{
									remaining.Enqueue(i.currentNode);
								}
							}
						}
					}
				}
			}

			// Finished items are collected and removed after the loop, because removing from
			// objects while enumerating it would throw.
			List<TransportItem> reachedTargets = new List<TransportItem>();

			foreach (var kvp in objects)
			{
				TransportItem item = kvp.Key;
				GameObject packet = kvp.Value;

				if (pausedItems.Contains(item))
				{
					continue;
				}

				item.MoveNext();

				if (item.AtTarget)
				{
					reachedTargets.Add(item);
				}

				// A packet that reached its target is destroyed at the end of its animation, not
				// here.
				DisplayItem(packet, item, true);
			}

			foreach (TransportItem item in reachedTargets)
			{
				objects.Remove(item);
			}
		}


		/// <summary>
		/// Maps grid (x, y) to world (x, 0, y). With showMovement it animates only when the packet
		/// must move; otherwise it snaps there and faces the current step.
		/// </summary>
		private void DisplayItem(GameObject packet, TransportItem item, bool showMovement)
		{
			Vector3 targetPos = new Vector3(item.position.x, 0, item.position.y);
			if (showMovement)
			{
				if (targetPos != packet.transform.position)
				{
					StartCoroutine(ShowMovement(packet, item, targetPos));
				}
			}
			else
			{
				packet.transform.position = targetPos;
				if (item.currentNode != null)
				{
					packet.transform.forward = item.currentNode.direction;
				}
			}
		}

		/// <summary>
		/// Counts running ShowMovement coroutines; each raises it on start and lowers it when done,
		/// and Simulate acts only at zero.
		/// </summary>
		private int activeCoroutines = 0;
		private IEnumerator ShowMovement(GameObject packet, TransportItem item, Vector3 target)
		{
			activeCoroutines++;
			while (packet.transform.position != target)
			{
				// MoveTowards lands exactly on target once within speed * deltaTime, which ends
				// the loop.
				packet.transform.position = Vector3.MoveTowards(packet.transform.position, target, speed * Time.deltaTime);
				yield return null;
			}
			if (item.currentNode != null)
			{
				// Faces the step now current; at the destination that is the end node, which
				// points up just before the packet is destroyed.
				packet.transform.forward = item.currentNode.direction;
			}
			if (item.AtTarget)
			{
				Destroy(packet);
			}
			activeCoroutines--;
		}



		#region Maps and Road Network

		/// <summary>
		/// Order matters: entry points add their cells to roads, and AddNodes reads entryPoints, so
		/// both must exist before CreateGraph. Tiles are drawn for entry cells too.
		/// </summary>
		private void BuildMap()
		{
			CreateRoads();
			AddEntryPoints();
			CreateGraph();
			foreach (GridPosition p in roads)
			{
				Renderer tile = Instantiate(roadTilePrefab);
				tile.transform.position = new Vector3(p.x, 0, p.y);
				tile.transform.localScale = roadTilePrefab.transform.localScale;
				tile.transform.localEulerAngles = roadTilePrefab.transform.localEulerAngles;
				tile.material.color = GetTileColor(p);
			}
		}

		private void CreateRoads()
		{
			roads = new HashSet<GridPosition>();
			for (int x = 0; x <= mapSize; x++)
			{
				for (int y = 0; y <= mapSize; y++)
				{
					// With mapSize 4 the 25 cells yield 21 roads; only the four cells with x and y
					// in {1, 3} stay empty.
					if (x == 0 || y == 0 || x == mapSize || y == mapSize
						|| x == mapSize / 2 || y == mapSize / 2
						)
					{
						AddRoad(x, y);
					}
				}
			}
		}

		/// <summary>
		/// All nodes are created before any links, because AddConnections looks up the nodes of
		/// each node's next cell.
		/// </summary>
		private void CreateGraph()
		{
			// nodes (vertex/destination) based directed graph
			graphNodes = new List<TransportNode>();
			roadToNodes = new Dictionary<GridPosition, List<TransportNode>>();

			foreach (GridPosition pos in roads)
			{
				AddNodes(pos);
			}

			directedGraph = new Dictionary<TransportNode, List<TransportNode>>();
			foreach (TransportNode node in graphNodes)
			{
				AddConnections(node);
			}
		}

		private void AddNodes(GridPosition pos)
		{
			// add all next nodes that are connected (exactly one axis must be zero)
			for (int dx = -1; dx <= 1; dx++)
			{
				for (int dz = -1; dz <= 1; dz++)
				{
					// ensure we don't accept both instead of one or the other 
					bool isXAxisZero = dx == 0;
					bool isZAxisZero = dz == 0;

					// Only the four orthogonal offsets pass; diagonals and (0,0) have both or
					// neither axis zero.
					if (isXAxisZero != isZAxisZero)
					{
						GridPosition next = new GridPosition(pos.x + dx, pos.y + dz);
						if (roads.Contains(next))
						{
							TransportNode node = new TransportNode(pos, next);
							graphNodes.Add(node);
							roadToNodes.GetOrAddNew(pos).Add(node);
						}
					}
				}
			}

			// add destinations
			if (entryPoints.Contains(pos))
			{
				TransportNode node = new TransportNode(pos, GridPosition.NA);
				graphNodes.Add(node);
				roadToNodes.GetOrAddNew(pos).Add(node);
			}
		}

		private void AddConnections(TransportNode node)
		{
			if (node.next == GridPosition.NA)
			{
				return;
			}

			// next is always a road cell adjacent to position, which gives it at least the node
			// pointing back, so this lookup finds a list.
			foreach (TransportNode nextNode in roadToNodes[node.next])
			{
				// Skips the node leading straight back, so (2,0) -> (2,1) links to (2,1) -> (2,2)
				// but not to (2,1) -> (2,0).
				if (nextNode.next != node.position)
				{
					directedGraph.GetOrAddNew(node).Add(nextNode);
				}
			}
		}

		private void AddRoad(int x, int y)
		{
			roads.Add(new GridPosition(x, y));
		}

		private void AddEntryPoints()
		{
			// One point below and one above the left, middle and right columns; with mapSize 4
			// these are (0,-1), (2,-1), (4,-1), (0,5), (2,5) and (4,5).
			GridPosition[] points =
			{
				new GridPosition(0, -1),
				new GridPosition(mapSize, -1),
				new GridPosition(mapSize, mapSize + 1),
				new GridPosition(0, mapSize + 1),
				new GridPosition(mapSize / 2, -1),
				new GridPosition(mapSize / 2, mapSize + 1),
			};

			entryPoints = new HashSet<GridPosition>(points);
			foreach (GridPosition p in points)
			{
				roads.Add(p);
			}
		}

		#endregion


		#region routing

		// BFS based path finding
		public Queue<TransportNode> CalculateRoute(GridPosition source, GridPosition dest)
		{
			// the parents are identified by the "next" of the TransportNode
			Dictionary<TransportNode, TransportNode> parents = new Dictionary<TransportNode, TransportNode>();
			// The search starts from every node at source, including its end node, which has no
			// outgoing links.
			Queue<TransportNode> inspections = new Queue<TransportNode>();
			foreach (TransportNode root in roadToNodes[source])
			{
				inspections.Enqueue(root);
			}

			// After 10000 dequeues the search gives up and returns null.
			int infiniteBreaker = 0;
			while (true)
			{
				infiniteBreaker++;
				if (infiniteBreaker > 10000)
				{
					Debug.LogError("Breaking without finding");
					return null;
				}

				TransportNode inspecting = inspections.Dequeue();

				// The first node found at dest comes through a link from the adjacent cell; the
				// node pointing back is never linked, so the end node is found and the route
				// finishes with it.
				if (inspecting.position == dest)
				{
					Queue<TransportNode> tempReversedQueue = new Queue<TransportNode>();
					TransportNode node = inspecting;
					// Walks the parent links back until a node at source, then reverses them so
					// the queue runs from source to dest.
					while (parents.ContainsKey(node) && node.position != source)
					{
						tempReversedQueue.Enqueue(node);
						node = parents[node];
					}
					tempReversedQueue.Enqueue(node);
					return new Queue<TransportNode>(tempReversedQueue.Reverse());
				}

				// children == adjacent nodes reachable in 1 step from graph
				List<TransportNode> children = directedGraph.GetOrAddNew(inspecting);
				foreach (TransportNode child in children)
				{
					// Only the first discovery of a node is kept, so breadth-first order gives
					// routes with the fewest steps.
					if (!parents.ContainsKey(child))
					{
						inspections.Enqueue(child);
						parents[child] = inspecting;
					}
				}
			}
		}
		#endregion

		#region Colors

		/// <summary>
		/// Entry points get a color from their position and every other cell is grey. With mapSize
		/// 4, (2,-1) gives r 0.5, g -0.25 and b 1, since x is neither at most 0 nor at least 4.
		/// </summary>
		public Color GetTileColor(GridPosition pos)
		{
			if (!entryPoints.Contains(pos))
			{
				return Color.grey;
			}
			float r = (float)pos.x / mapSize;
			float g = (float)pos.y / mapSize;
			float b = (pos.x <= 0 || pos.x >= mapSize) && (pos.y <= 0 || pos.y >= mapSize) ? 0 : 1;

			return new Color(r, g, b);
		}
		#endregion
	}
}
