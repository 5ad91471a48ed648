/*
 * Exercises the A* search on hand-built graphs and the pathfinding graph built for a level. Grid
 * wraps a 10 by 10 cell neighbour callback in an AStar. Length adds up the step distances of a
 * returned path, so costs can be compared with worked optima. The last two tests boot a level: one
 * checks a seeker's path round a box, the other how the graph's centre and size follow a level's
 * colliders.
 */
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using Xunit;

public class PathfindingTests : GameTest
{
	// An 8-connected grid of 10 x 10 cells on y = 0 less the walls.
	static AStar Grid(params int[][] walls)
	{
		return new AStar(n =>
		{
			// The loops also reach the offset (0, 0), so n itself is listed among its own
			// neighbours.
			List<AStarNode> around = new List<AStarNode>();
			for (int x = n.x - 1; x <= n.x + 1; x++)
			{
				for (int z = n.z - 1; z <= n.z + 1; z++)
				{
					// The lambda captures walls, so every call checks each neighbour against the
					// whole list.
					if (x >= 0 && z >= 0 && x < 10 && z < 10 && !walls.Any(w => w[0] == x && w[1] == z))
					{
						around.Add(new AStarNode(x, 0, z));
					}
				}
			}
			return around;
		});
	}

	static float Length(List<AStarNode> path)
	{
		float length = 0f;
		// Each step is measured from the node before it, so a path of zero or one nodes gives 0.
		for (int i = 1; i < path.Count; i++)
		{
			length += path[i].DistanceTo(path[i - 1]);
		}
		return length;
	}

	[Fact]
	public void AStarGoesRoundAWallByTheShortestWayOrSaysThereIsNone()
	{
		// The wall fills x = 4 for z = 0 to 7, so only z = 8 and 9 stay open and the path must
		// climb from z = 1 to 8 and back down.
		int[][] wall = Enumerable.Range(0, 8).Select(z => new int[] { 4, z }).ToArray();
		List<AStarNode> path;
		Assert.True(Grid(wall).FindPath(1, 0, 1, 7, 0, 1, out path));
		Assert.Equal(new AStarNode(1, 0, 1), path[0]);
		Assert.Equal(new AStarNode(7, 0, 1), path[path.Count - 1]);
		Assert.All(path, n => Assert.False(n.x == 4 && n.z < 8));
		// Rising 7 and falling 7 in z takes at least 14 steps, which is 15 nodes; six of those
		// steps also move x by one diagonally, so the length is 8 + 6√2, about 16.49.
		Assert.Equal(15, path.Count);
		Assert.Equal(8f + 6f * Mathf.Sqrt(2f), Length(path), 3);
		// These walls and the grid edge below z = 0 shut the goal (7, 1) and (7, 0) into a pocket,
		// so the search fails and hands back a null path.
		Assert.False(Grid(new int[] { 6, 0 }, new int[] { 6, 1 }, new int[] { 6, 2 }, new int[] { 7, 2 }, new int[] { 8, 2 }, new int[] { 8, 1 }, new int[] { 8, 0 }).FindPath(1, 0, 1, 7, 0, 1, out path));
		Assert.Null(path);
	}

	// A node first reached the long way round is reached again by a shorter way before it is expanded.
	[Fact]
	public void AStarTakesTheShorterWayToANodeItAlreadyReached()
	{
		// Through far the gate costs 15 + √50, about 22.07; through near it costs √50 + 5, about
		// 12.07. Far is only 5 from the goal, so the gate is first reached through far, and the
		// path must still end s, near, gate, goal.
		AStarNode s = new AStarNode(0, 0, 0), far = new AStarNode(15, 0, 0), near = new AStarNode(5, 0, 5), gate = new AStarNode(10, 0, 5), goal = new AStarNode(20, 0, 0);
		Dictionary<AStarNode, AStarNode[]> edges = new Dictionary<AStarNode, AStarNode[]>
		{
			{ s, new AStarNode[] { far, near } }, { far, new AStarNode[] { gate } }, { near, new AStarNode[] { gate } }, { gate, new AStarNode[] { goal } }, { goal, new AStarNode[0] }
		};
		List<AStarNode> path;
		// The callback returns new node objects, so both the search and the edges lookup must
		// match nodes by coordinates, as the equality checks above already rely on.
		Assert.True(new AStar(n => edges[n].Select(e => new AStarNode(e.x, e.y, e.z)).ToList()).FindPath(0, 0, 0, 20, 0, 0, out path));
		Assert.Equal(4, path.Count);
		Assert.Equal(near, path[1]);
	}

	[Fact]
	public void ASeekerFindsItsWayRoundAWallOnTheLevelsGraph()
	{
		BootInLevel("yard");
		AstarPath graph = PathFindingManager.Get().GetComponent<AstarPath>();
		Assert.Equal(new Vector3(0f, -0.5f, 0f), graph.center);
		Assert.Equal(new Vector2(50f, 50f), graph.size);
		Box("wall", new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 10f));
		Seeker seeker = new GameObject("guard").AddComponent<Seeker>();
		Path found = null;
		seeker.StartPath(new Vector3(-5f, 0f, 0f), new Vector3(5f, 0f, 0f), p => found = p);
		Engine.Step();
		Assert.False(found.error);
		Assert.Equal(new Vector3(-5f, 0f, 0f), found.vectorPath[0]);
		Assert.Equal(new Vector3(5f, 0f, 0f), found.vectorPath[found.vectorPath.Count - 1]);
		// No waypoint may fall on the wall's footprint, which spans |x| ≤ 0.5 and |z| ≤ 5.
		Assert.All(found.vectorPath, v => Assert.True(Mathf.Abs(v.x) > 0.5f || Mathf.Abs(v.z) > 5f));
		// A straight line would be 10; going round an end at z = ±5 costs at least 2·√50, about
		// 14.1, before any clearance.
		Assert.InRange(found.GetTotalLength(), 15f, 20f);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TheGraphSpansTheLevelsSolidCollidersEvenInactiveOnes()
	{
		PathFindingManager manager = PathFindingManager.Get();
		AstarPath graph = manager.GetComponent<AstarPath>();
		// The rock hangs under the level-named object and the inactive ship under the Generated
		// one; both are expected to count.
		Box("rock", Vector3.zero, new Vector3(2f, 2f, 2f)).transform.parent = new GameObject("cove").transform;
		GameObject ship = Box("ship", new Vector3(100f, 0f, 0f), new Vector3(2f, 2f, 2f));
		ship.transform.parent = new GameObject("coveGenerated").transform;
		ship.SetActive(false);
		// This box lies 100 units the other way, yet the expected bounds leave it out.
		Box("zone", new Vector3(-100f, 0f, 0f), Vector3.one, "Untagged", true).transform.parent = ship.transform.parent;
		manager.LoadLevelGraph("cove");
		// The counted boxes span x from -1 to 101, which gives a centre of 50 and a width of 102;
		// the sizes 112 and 12 show a margin of 5 on each side.
		Assert.Equal(new Vector3(50f, 0f, 0f), graph.center);
		Assert.Equal(new Vector2(112f, 12f), graph.size);
		// A level without colliders must leave the previous graph in place and log the message
		// below.
		manager.LoadLevelGraph("emptyLevel");
		Assert.Equal(new Vector3(50f, 0f, 0f), graph.center);
		Assert.Contains("PathFindingManager: no colliders in emptyLevel, graph kept", log);
	}
}
