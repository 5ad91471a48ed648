// Stand-in for the A* Pathfinding Project package, written from the game's calls (src/Ia.cs, src/Sheep.cs): the grid and the A* search behind Seeker and AstarPath.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	// A rectangle of square cells in the XZ plane. Cell (x, z) has index x + z * width.
	internal class GridArea
	{
		public readonly float minX, minZ, cellSize;
		public readonly int width, depth;

		public GridArea(float minX, float minZ, int width, int depth, float cellSize)
		{
			this.minX = minX;
			this.minZ = minZ;
			this.width = width;
			this.depth = depth;
			this.cellSize = cellSize;
		}

		public float maxX { get { return minX + width * cellSize; } }
		public float maxZ { get { return minZ + depth * cellSize; } }

		public bool Contains(Vector3 p)
		{
			return p.x >= minX && p.x <= maxX && p.z >= minZ && p.z <= maxZ;
		}

		// The cell holding x (or z); points outside are clamped to the border cells.
		public int CellX(float x) { return Mathf.Clamp(Mathf.FloorToInt((x - minX) / cellSize), 0, width - 1); }
		public int CellZ(float z) { return Mathf.Clamp(Mathf.FloorToInt((z - minZ) / cellSize), 0, depth - 1); }

		public Vector3 Centre(int x, int z, float y)
		{
			return new Vector3(minX + (x + 0.5f) * cellSize, y, minZ + (z + 0.5f) * cellSize);
		}

		public override string ToString()
		{
			return width + "x" + depth + " cells of " + cellSize + " m from (" + minX + ", " + minZ + ")";
		}

		// A grid aligned on multiples of the cell size, around two points, padded; when that would make
		// more than maxCells cells, the cells grow instead.
		public static GridArea Around(Vector3 a, Vector3 b, float cellSize, float padding, int maxCells)
		{
			float x0 = Mathf.Min(a.x, b.x) - padding, x1 = Mathf.Max(a.x, b.x) + padding;
			float z0 = Mathf.Min(a.z, b.z) - padding, z1 = Mathf.Max(a.z, b.z) + padding;
			float size = cellSize > 0f ? cellSize : 1f;
			float cells = (x1 - x0) * (z1 - z0) / (size * size);
			if (cells > maxCells)
			{
				size *= Mathf.Sqrt(cells / maxCells);
			}
			while (true)
			{
				float minX = Mathf.Floor(x0 / size) * size, minZ = Mathf.Floor(z0 / size) * size;
				int width = Mathf.Max(1, Mathf.CeilToInt((x1 - minX) / size));
				int depth = Mathf.Max(1, Mathf.CeilToInt((z1 - minZ) / size));
				if (width * depth <= maxCells)
				{
					return new GridArea(minX, minZ, width, depth, size);
				}
				size *= 1.05f;
			}
		}
	}

	// What blocks a cell: a non-trigger collider that is not part of a moving body (nothing with a
	// Rigidbody or CharacterController on it or above it) and not part of the searching object,
	// overlapping an upright capsule of radius 0.4 m that spans 0.3 m to 1.8 m above a given height.
	internal class Obstacles
	{
		public const float Radius = 0.4f;
		public const float Bottom = 0.3f;
		public const float Top = 1.8f;
		const float BucketSize = 4f;
		const int Samples = 5;

		readonly float baseY;
		readonly Dictionary<long, List<Collider>> buckets = new Dictionary<long, List<Collider>>();

		// Keeps the candidates that block now and reach the capsule's height band inside the area,
		// sorted into 4 m buckets by their bounds widened by the capsule's radius.
		public Obstacles(IEnumerable<Collider> candidates, GridArea area, float baseY, Transform ignore)
		{
			this.baseY = baseY;
			foreach (Collider c in candidates)
			{
				if (!IsBlocking(c, ignore))
				{
					continue;
				}
				Bounds b = c.bounds;
				if (b.max.y < baseY + Bottom || b.min.y > baseY + Top)
				{
					continue;
				}
				float x0 = Mathf.Max(b.min.x - Radius, area.minX), x1 = Mathf.Min(b.max.x + Radius, area.maxX);
				float z0 = Mathf.Max(b.min.z - Radius, area.minZ), z1 = Mathf.Min(b.max.z + Radius, area.maxZ);
				if (x0 > x1 || z0 > z1)
				{
					continue;
				}
				for (int bx = Bucket(x0); bx <= Bucket(x1); bx++)
				{
					for (int bz = Bucket(z0); bz <= Bucket(z1); bz++)
					{
						List<Collider> list;
						if (!buckets.TryGetValue(Key(bx, bz), out list))
						{
							list = new List<Collider>();
							buckets[Key(bx, bz)] = list;
						}
						list.Add(c);
					}
				}
			}
		}

		public static bool IsBlocking(Collider c, Transform ignore)
		{
			if (c == null || !c.enabled || c.isTrigger || !c.gameObject.activeInHierarchy)
			{
				return false;
			}
			if (ignore != null && (c.transform == ignore || c.transform.IsChildOf(ignore)))
			{
				return false;
			}
			for (Transform t = c.transform; t != null; t = t.parent)
			{
				if (t.GetComponent<Rigidbody>() != null || t.GetComponent<CharacterController>() != null)
				{
					return false;
				}
			}
			return true;
		}

		static int Bucket(float v)
		{
			return Mathf.FloorToInt(v / BucketSize);
		}

		static long Key(int bx, int bz)
		{
			return ((long)bx << 32) ^ (uint)bz;
		}

		// The collider blocking a capsule standing at (x, baseY, z), or null. Bounds pick the
		// candidates; the physics' sphere overlaps along the capsule's axis decide.
		public Collider BlockerAt(float x, float z)
		{
			List<Collider> list;
			if (!buckets.TryGetValue(Key(Bucket(x), Bucket(z)), out list))
			{
				return null;
			}
			Bounds capsule = new Bounds(new Vector3(x, baseY + (Bottom + Top) * 0.5f, z), new Vector3(2f * Radius, Top - Bottom, 2f * Radius));
			List<Collider> near = null;
			foreach (Collider c in list)
			{
				if (c != null && c.bounds.Intersects(capsule))
				{
					if (near == null)
					{
						near = new List<Collider>();
					}
					near.Add(c);
				}
			}
			if (near == null)
			{
				return null;
			}
			float low = baseY + Bottom + Radius, high = baseY + Top - Radius;
			for (int i = 0; i < Samples; i++)
			{
				Vector3 p = new Vector3(x, Mathf.Lerp(low, high, i / (float)(Samples - 1)), z);
				foreach (Collider hit in Physics.OverlapSphere(p, Radius, Physics.AllLayers))
				{
					if (near.Contains(hit))
					{
						return hit;
					}
				}
			}
			return null;
		}
	}

	// An A* search over one grid, with 8-neighbour moves and no corner cutting. Walkability is worked
	// out cell by cell as the search reaches it.
	internal class GridSearch
	{
		const float LocalPadding = 10f;
		const int LocalMaxCells = 4096;
		const int SnapRings = 2;
		const int MaxExpanded = 200000;
		const float Diagonal = 1.41421356f;

		readonly GridArea area;
		readonly Obstacles obstacles;
		readonly Dictionary<int, bool> walkable = new Dictionary<int, bool>();

		public GridSearch(GridArea area, Obstacles obstacles)
		{
			this.area = area;
			this.obstacles = obstacles;
		}

		// Searches on the active graph when it holds both points, else on a local grid around them.
		public static Path FindPath(Vector3 start, Vector3 end, Transform ignore)
		{
			AstarPath graph = AstarPath.active;
			GridArea area = graph != null ? graph.Area() : null;
			if (area == null || !area.Contains(start) || !area.Contains(end))
			{
				area = GridArea.Around(start, end, graph != null ? graph.nodeSize : 1f, LocalPadding, LocalMaxCells);
			}
			return new GridSearch(area, new Obstacles(CollectColliders(), area, start.y, ignore)).Find(start, end);
		}

		// The colliders of the active objects; Obstacles keeps those that block.
		public static Collider[] CollectColliders()
		{
			return Object.FindObjectsOfType<Collider>();
		}

		public bool Walkable(int x, int z)
		{
			if (x < 0 || z < 0 || x >= area.width || z >= area.depth)
			{
				return false;
			}
			int index = x + z * area.width;
			bool free;
			if (!walkable.TryGetValue(index, out free))
			{
				Vector3 c = area.Centre(x, z, 0f);
				free = obstacles.BlockerAt(c.x, c.z) == null;
				walkable[index] = free;
			}
			return free;
		}

		// The walkable cell nearest to p: its own cell, else the closest one within rings cells; -1 if none.
		public int Nearest(Vector3 p, int rings)
		{
			int cx = area.CellX(p.x), cz = area.CellZ(p.z);
			if (Walkable(cx, cz))
			{
				return cx + cz * area.width;
			}
			int best = -1;
			float bestDistance = float.MaxValue;
			for (int x = cx - rings; x <= cx + rings; x++)
			{
				for (int z = cz - rings; z <= cz + rings; z++)
				{
					if (Walkable(x, z))
					{
						Vector3 c = area.Centre(x, z, p.y);
						float d = new Vector2(c.x - p.x, c.z - p.z).sqrMagnitude;
						if (d < bestDistance)
						{
							bestDistance = d;
							best = x + z * area.width;
						}
					}
				}
			}
			return best;
		}

		public Path Find(Vector3 start, Vector3 end)
		{
			if (!area.Contains(start))
			{
				return Path.Failed("The start point " + start + " is outside the graph (" + area + ").");
			}
			if (!area.Contains(end))
			{
				return Path.Failed("The end point " + end + " is outside the graph (" + area + ").");
			}
			Collider blocker = obstacles.BlockerAt(end.x, end.z);
			if (blocker != null)
			{
				return Path.Failed("The end point " + end + " is blocked by " + blocker.name + ".");
			}
			int from = Nearest(start, SnapRings);
			if (from < 0)
			{
				return Path.Failed("No walkable node near the start point " + start + ".");
			}
			int to = Nearest(end, SnapRings);
			if (to < 0)
			{
				return Path.Failed("No walkable node near the end point " + end + ".");
			}

			int toX = to % area.width, toZ = to / area.width;
			Dictionary<int, float> cost = new Dictionary<int, float>();
			Dictionary<int, int> cameFrom = new Dictionary<int, int>();
			HashSet<int> closed = new HashSet<int>();
			PriorityQueue<int, float> open = new PriorityQueue<int, float>();
			cost[from] = 0f;
			open.Enqueue(from, Heuristic(from % area.width, from / area.width, toX, toZ));
			bool found = false;
			while (open.Count > 0)
			{
				int current = open.Dequeue();
				if (!closed.Add(current))
				{
					continue;
				}
				if (current == to)
				{
					found = true;
					break;
				}
				if (closed.Count > MaxExpanded)
				{
					return Path.Failed("The search from " + start + " to " + end + " gave up after " + MaxExpanded + " nodes.");
				}
				int cx = current % area.width, cz = current / area.width;
				for (int dx = -1; dx <= 1; dx++)
				{
					for (int dz = -1; dz <= 1; dz++)
					{
						if (dx == 0 && dz == 0)
						{
							continue;
						}
						int nx = cx + dx, nz = cz + dz;
						int next = nx + nz * area.width;
						if (!Walkable(nx, nz) || closed.Contains(next))
						{
							continue;
						}
						bool diagonal = dx != 0 && dz != 0;
						if (diagonal && (!Walkable(cx + dx, cz) || !Walkable(cx, cz + dz)))
						{
							continue;
						}
						float g = cost[current] + area.cellSize * (diagonal ? Diagonal : 1f);
						float known;
						if (cost.TryGetValue(next, out known) && known <= g)
						{
							continue;
						}
						cost[next] = g;
						cameFrom[next] = current;
						open.Enqueue(next, g + Heuristic(nx, nz, toX, toZ));
					}
				}
			}
			if (!found)
			{
				return Path.Failed("No path from " + start + " to " + end + " (" + closed.Count + " nodes searched).");
			}

			List<int> cells = new List<int>();
			for (int c = to; ; c = cameFrom[c])
			{
				cells.Add(c);
				if (c == from)
				{
					break;
				}
			}
			cells.Reverse();
			return Build(cells, start, end);
		}

		float Heuristic(int x, int z, int toX, int toZ)
		{
			int ax = Mathf.Abs(toX - x), az = Mathf.Abs(toZ - z);
			return area.cellSize * (Mathf.Max(ax, az) + (Diagonal - 1f) * Mathf.Min(ax, az));
		}

		// The start point, the cells' centres, the end point. The centre of the cell holding the start
		// (or the end) is left out, as the exact point stands in for it; y follows the distance walked.
		Path Build(List<int> cells, Vector3 start, Vector3 end)
		{
			int startCell = area.CellX(start.x) + area.CellZ(start.z) * area.width;
			int endCell = area.CellX(end.x) + area.CellZ(end.z) * area.width;
			List<Vector3> points = new List<Vector3>();
			points.Add(start);
			for (int i = 0; i < cells.Count; i++)
			{
				if ((i == 0 && cells[i] == startCell) || (i == cells.Count - 1 && cells[i] == endCell))
				{
					continue;
				}
				points.Add(area.Centre(cells[i] % area.width, cells[i] / area.width, 0f));
			}
			points.Add(end);

			float total = 0f;
			float[] walked = new float[points.Count];
			for (int i = 1; i < points.Count; i++)
			{
				total += new Vector2(points[i].x - points[i - 1].x, points[i].z - points[i - 1].z).magnitude;
				walked[i] = total;
			}
			Path path = new Path();
			for (int i = 0; i < points.Count; i++)
			{
				Vector3 p = points[i];
				if (i > 0 && i < points.Count - 1)
				{
					p.y = total > 0f ? Mathf.Lerp(start.y, end.y, walked[i] / total) : start.y;
				}
				path.vectorPath.Add(p);
			}
			return path;
		}
	}
}
