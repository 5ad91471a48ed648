using UnityEngine;
using Pathfinding;

public class PathFindingManager : MonoBehaviour
{
	// Room left around the level's colliders, in metres on each side.
	private const float margin = 5.0f;

	public static PathFindingManager Get()
	{
		GameObject g = GameObject.FindGameObjectWithTag("PathFindingManager");
		if (g == null)
		{
			g = (GameObject)(Instantiate(Resources.Load("Prefabs/Utils/Managers/pathFindingManager")));
		}
		return g.GetComponent<PathFindingManager>();
	}
	
	// Makes the path graph fit the level: the bounds of the non-trigger colliders under the level's
	// roots (the inactive ones too, generated objects are switched on afterwards), padded, then
	// scanned. A level without colliders leaves the graph as it is.
	public void LoadLevelGraph(string levelName)
	{
		AstarPath astar = GetComponent<AstarPath>();
		if (astar == null)
		{
			Debug.LogWarning("PathFindingManager: no AstarPath to load " + levelName + " into");
			return;
		}
		
		bool found = false;
		Bounds bounds = new Bounds();
		string[] roots = { levelName, levelName + "Generated", levelName + "Colliders" };
		foreach (string rootName in roots)
		{
			GameObject root = GameObject.Find(rootName);
			if (root == null) continue;
			foreach (Collider c in root.GetComponentsInChildren<Collider>(true))
			{
				if (c.isTrigger) continue;
				if (!found)
				{
					bounds = c.bounds;
					found = true;
				}
				else
				{
					bounds.Encapsulate(c.bounds);
				}
			}
		}
		if (!found)
		{
			Debug.Log("PathFindingManager: no colliders in " + levelName + ", graph kept");
			return;
		}
		
		astar.center = bounds.center;
		astar.size = new Vector2(bounds.size.x + 2.0f * margin, bounds.size.z + 2.0f * margin);
		astar.Scan();
	}
}
