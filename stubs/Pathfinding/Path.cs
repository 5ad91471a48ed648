// Stand-in for the A* Pathfinding Project package, written from the game's calls (src/Ia.cs, src/Sheep.cs): the path result and its callback.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	// The callback a Seeker calls, on a later frame, with the finished path.
	public delegate void OnPathDelegate(Path p);

	public class Path
	{
		// The way to walk: the exact start point, the centres of the grid cells in between, the exact
		// end point; y goes linearly from start.y to end.y along the way. Empty when error is set.
		public List<Vector3> vectorPath = new List<Vector3>();
		// True when no path exists or the points are outside the graph.
		public bool error;
		// Why the search failed, readable; empty when it did not.
		public string errorLog = string.Empty;

		// The length of vectorPath, summed segment by segment.
		public float GetTotalLength()
		{
			float length = 0f;
			for (int i = 1; i < vectorPath.Count; i++)
			{
				length += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
			}
			return length;
		}

		internal static Path Failed(string reason)
		{
			Path p = new Path();
			p.error = true;
			p.errorLog = reason;
			return p;
		}
	}
}
