// Stand-in for the Standard Assets spline helper Interpolate, written from its caller (src/MeleeWeaponTrail.cs).
using System.Collections.Generic;
using UnityEngine;

public class Interpolate
{
	// The uniform Catmull-Rom curve through the nodes: for each segment, its start node and `slices`
	// points between it and the next node, then the last node; node k is point k * (slices + 1), as
	// MeleeWeaponTrail lays 1 + slices placeholders per sample. Open curves repeat their end nodes as
	// outer control points; with loop, a last segment goes back to the first node.
	public static IEnumerable<Vector3> NewCatmullRom(Vector3[] nodes, int slices, bool loop)
	{
		if (nodes == null || nodes.Length == 0)
		{
			yield break;
		}
		int count = nodes.Length;
		int steps = Mathf.Max(0, slices) + 1;
		int segments = loop ? count : count - 1;
		for (int s = 0; s < segments; s++)
		{
			Vector3 p0 = nodes[Index(s - 1, count, loop)];
			Vector3 p1 = nodes[s];
			Vector3 p2 = nodes[Index(s + 1, count, loop)];
			Vector3 p3 = nodes[Index(s + 2, count, loop)];
			for (int i = 0; i < steps; i++)
			{
				yield return CatmullRom(p0, p1, p2, p3, i / (float)steps);
			}
		}
		yield return loop ? nodes[0] : nodes[count - 1];
	}

	static int Index(int i, int count, bool loop)
	{
		if (loop)
		{
			return ((i % count) + count) % count;
		}
		return Mathf.Clamp(i, 0, count - 1);
	}

	static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float t2 = t * t, t3 = t2 * t;
		return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}
}
