using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class AStarNode : System.IComparable<AStarNode>,System.IEquatable<AStarNode>
{
	public int x,y,z; // index of the node
	public float f,g,h;
	
	public AStarNode (int _x,int _y,int _z)
	{
		x = _x; y = _y; z = _z;
		f = g = h = 0;
	}

	public void SetDistanceAndUpdate(AStarNode node)
	{
		h = DistanceTo(node);
		Update ();
	}
	
	public float DistanceTo(AStarNode node)
	{
		return Mathf.Sqrt ( (x-node.x)*(x-node.x) 
		                   +(y-node.y)*(y-node.y) 
		                   +(z-node.z)*(z-node.z));
	}

	public void Update()
	{
		f = g+h;
	}

	public override string ToString ()
	{
		return "[ "+x+" "+y+" "+z+" ] "+"f "+f+" g "+g+" h "+h;
	}


	/*
	 * Comparer = sort by f value ( ex : Nodes.List.Sort())
	 */
	public int CompareTo(AStarNode other)
	{
		return f.CompareTo(other.f);
	}
	
	public bool Equals(AStarNode n)
	{
		return x == n.x && y == n.y && z == n.z;
	}

	public override int GetHashCode ()
	{
		return (string.Empty+x+" "+y+" "+z).GetHashCode();
	}
}

public class AStar
{
	public delegate List<AStarNode> GetNeighbors(AStarNode node); // get neighboring nodes surrounding and including node
	private GetNeighbors getNeighbors;
	
	public AStar(GetNeighbors _getNeighbors)
	{
		getNeighbors = _getNeighbors;
	}
	
	public bool FindPath(int x0,int y0,int z0,int x1,int y1,int z1,out List<AStarNode> list)
	{
		List<AStarNode> closedSet = new List<AStarNode>(); // empty
		List<AStarNode> openSet = new List<AStarNode>(); // empty
		Dictionary<AStarNode,AStarNode> cameFrom = new Dictionary<AStarNode, AStarNode>(); // empty

		AStarNode start = new AStarNode (x0,y0,z0); // start node
		AStarNode goal = new AStarNode (x1,y1,z1); // goal node
		
		start.h = start.DistanceTo (goal);
		start.Update ();
		
		openSet.Add (start);
		
		while (openSet.Count > 0)
		{
			AStarNode current = openSet[0];
			if (current.Equals(goal)) // the goal
			{
				list = GetPath(cameFrom,goal); // get the path
				return true; // over
			}
			openSet.RemoveAt (0); // remove
			closedSet.Add (current); // add
			closedSet.Sort(); // first is the better element
			
			List<AStarNode> neighbors = getNeighbors (current); // get neighbors
			for(int i = 0; i<neighbors.Count;i++) // for every neighbor
			{
				AStarNode neighbor = neighbors[i];
				// if we already known this node => NEVER DO THAT AGAIN
				if(closedSet.Contains(neighbor))
				{
					continue; 
				}
				
				float tentative_g_Score = current.g+current.DistanceTo(neighbor);
				bool tentative_is_better = false;
				// add a new element if false
				if(!openSet.Contains(neighbor)) // if neighbor is not in the openSet
				{
					openSet.Add (neighbor); // add to the Set so that openSet.Sort can sort it...
					neighbor.h = neighbor.DistanceTo(goal); // compute h (stupid h)
					tentative_is_better = true; // first time this node is seen
				}else if(tentative_g_Score < openSet.Find(item => item.Equals(neighbor)).g) // if neighbor is in the Set and its tentative score is better than its own g score
				{
					tentative_is_better = true; // yes
				}
				
				// if the tentative is better => compute data
				if(tentative_is_better)
				{
					AStarNode tmp = openSet.Find(item => item.Equals(neighbor));
					tmp.g = tentative_g_Score;
					tmp.Update ();
					openSet.Sort(); // openSet is sorted by the element with the minimum f
					cameFrom[neighbor] = current; // cameForm[neighbor]: set parent of neighbor to the current node
				}
			} // for each neighbor
		} // while
		
		list = null; // no path
		return false;
	}
	
	
	public List<AStarNode> GetPath(Dictionary<AStarNode,AStarNode> cameFrom,AStarNode current)
	{
		if(cameFrom.ContainsKey(current))
		{
			List<AStarNode> p = GetPath(cameFrom,cameFrom[current]);
			p.Add (current);
			return p;
		}
		
		List<AStarNode> l = new List<AStarNode>();
		l.Add(current);
		return l;
	}
} // class AStar
