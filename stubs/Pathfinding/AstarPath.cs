// Stand-in for the A* Pathfinding Project package, written from the game's calls (src/Ia.cs, src/PathFindingManager.cs): the scene's path graph.
using UnityEngine;

namespace Pathfinding
{
	// A node of the graph, as GetNearest answers it.
	public class GraphNode
	{
		public Vector3 position;
		public bool walkable;

		public GraphNode(Vector3 position, bool walkable)
		{
			this.position = position;
			this.walkable = walkable;
		}
	}

	// GetNearest's answer.
	public struct NNInfo
	{
		public GraphNode node;
	}

	// The scene's graph: a grid of nodeSize cells over the rectangle of the XZ plane centred on
	// center, size.x wide along X and size.y along Z. Seekers search on it when it holds both ends of
	// the path; otherwise they use a grid of their own.
	public class AstarPath : MonoBehaviour
	{
		const long MaxCells = 4000000;
		const int NearestRings = 3;

		public static AstarPath active;

		public Vector3 center;
		public Vector2 size;
		public float nodeSize = 1f;

		GridArea area;

		void Awake()
		{
			active = this;
		}

		void OnDestroy()
		{
			if (active == this)
			{
				active = null;
			}
		}

		// Lays the grid over the area. Obstacles are not frozen here: which cells are walkable is read
		// from the colliders at each search, at the height the path starts from, so objects switched
		// on, created or moved since the scan count (the package would need a new scan).
		public void Scan()
		{
			if (size.x <= 0f || size.y <= 0f)
			{
				area = null;
				Debug.LogWarning("AstarPath: nothing to scan, the graph has no size.");
				return;
			}
			float cell = nodeSize > 0f ? nodeSize : 1f;
			int width = Mathf.Max(1, Mathf.CeilToInt(size.x / cell));
			int depth = Mathf.Max(1, Mathf.CeilToInt(size.y / cell));
			while ((long)width * depth > MaxCells)
			{
				cell *= 2f;
				width = Mathf.Max(1, Mathf.CeilToInt(size.x / cell));
				depth = Mathf.Max(1, Mathf.CeilToInt(size.y / cell));
			}
			area = new GridArea(center.x - width * cell * 0.5f, center.z - depth * cell * 0.5f, width, depth, cell);
			Debug.Log("AstarPath: scanned " + area + ".");
		}

		// The grid, scanned the first time it is asked for; null when the graph has no size.
		internal GridArea Area()
		{
			if (area == null && size.x > 0f && size.y > 0f)
			{
				Scan();
			}
			return area;
		}

		// The walkable node nearest to position (within three cells of the cell under it, at its height),
		// else the node under it, marked not walkable. Without a graph, a node at position.
		public NNInfo GetNearest(Vector3 position)
		{
			NNInfo info = new NNInfo();
			GridArea grid = Area();
			if (grid == null)
			{
				info.node = new GraphNode(position, true);
				return info;
			}
			GridSearch search = new GridSearch(grid, new Obstacles(GridSearch.CollectColliders(), grid, position.y, null));
			int index = search.Nearest(position, NearestRings);
			bool walkable = index >= 0;
			if (!walkable)
			{
				index = grid.CellX(position.x) + grid.CellZ(position.z) * grid.width;
			}
			info.node = new GraphNode(grid.Centre(index % grid.width, index / grid.width, position.y), walkable);
			return info;
		}
	}
}
