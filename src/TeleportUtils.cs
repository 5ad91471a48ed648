/*
 * The floating origin of the open sea: when the hero goes past the limit on X or Z, he is moved
 * back towards the origin by twice the limit, together with the objects in the teleport list
 * (turtles move themselves with TurtleControl.Teleport) and the camera.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeleportUtils
{
	public static float limit = 3000f;
	static float nearbyDistance = 100f;
	static List<GameObject> teleportList = new List<GameObject>();

	public static void AddToTeleportList(GameObject go)
	{
		if (go != null && !teleportList.Contains(go))
		{
			teleportList.Add(go);
		}
	}

	public static void CheckTeleport()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player == null)
		{
			return;
		}
		Vector3 position = player.transform.position;
		Vector3 v = Vector3.zero;
		if (Mathf.Abs(position.x) > limit)
		{
			v.x = -2f * limit * Mathf.Sign(position.x);
		}
		if (Mathf.Abs(position.z) > limit)
		{
			v.z = -2f * limit * Mathf.Sign(position.z);
		}
		if (v == Vector3.zero)
		{
			return;
		}
		teleportList.RemoveAll(go => go == null);
		GameObject hero = Utils.GetTopParent(player);
		if (!teleportList.Contains(hero))
		{
			Move(hero, v);
		}
		foreach (GameObject go in teleportList)
		{
			Move(go, v);
		}
		if (Camera.main != null)
		{
			Camera.main.transform.position += v;
		}
		Debug.Log("Teleport " + v);
	}

	static void Move(GameObject go, Vector3 v)
	{
		TurtleControl turtle = go.GetComponent<TurtleControl>();
		if (turtle != null)
		{
			turtle.Teleport(v);
		}
		else
		{
			go.transform.position += v;
		}
	}

	public static int GetNearbyTurtleNb()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		int nb = 0;
		foreach (GameObject go in teleportList)
		{
			if (go != null && player != null && go.GetComponent<TurtleControl>() != null
				&& Vector3.Distance(go.transform.position, player.transform.position) < nearbyDistance)
			{
				nb++;
			}
		}
		return nb;
	}
}
