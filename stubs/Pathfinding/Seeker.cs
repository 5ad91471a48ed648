// Stand-in for the A* Pathfinding Project package, written from the game's calls (src/Ia.cs, src/Sheep.cs): the component that asks for paths.
using UnityEngine;

namespace Pathfinding
{
	// Searches a path for the object it is on and hands it to the callback on a later frame, from
	// its Update. Its own colliders and those of moving bodies do not block.
	public class Seeker : MonoBehaviour
	{
		Path pending;
		OnPathDelegate pendingCallback;
		int pendingFrame;

		// Searches now and returns the path; the callback gets it in the Update of a later frame. A
		// request still waiting is dropped, its callback never runs.
		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
		{
			Path path = GridSearch.FindPath(start, end, transform);
			pending = path;
			pendingCallback = callback;
			pendingFrame = Time.frameCount;
			return path;
		}

		// False from StartPath until the callback has been called.
		public bool IsDone()
		{
			return pending == null;
		}

		void Update()
		{
			if (pending == null || Time.frameCount <= pendingFrame)
			{
				return;
			}
			Path path = pending;
			OnPathDelegate callback = pendingCallback;
			pending = null;
			pendingCallback = null;
			if (callback != null)
			{
				callback(path);
			}
		}
	}
}
