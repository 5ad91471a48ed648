/*
 * Helpers shared by the game's scripts: instantiation, hierarchy and level lookups, the active
 * camera, casts built on the physics, GUI drawing with pad navigation, and the layer masks.
 * Layers: 2 ignore raycast, 4 water, 8 player, 12 triggers, 13 guards, 14 effects.
 */
using UnityEngine;
using System.Collections;

public class Utils
{
	const int ignoreRaycastLayer = 1 << 2;
	const int waterLayer = 1 << 4;
	const int playerLayer = 1 << 8;
	const int triggerLayer = 1 << 12;
	const int guardLayer = 1 << 13;
	const int effectLayer = 1 << 14;
	const int solidMask = ~(ignoreRaycastLayer | waterLayer | playerLayer | triggerLayer | guardLayer | effectLayer);

	public static int playerMask = playerLayer;
	public static int guardMask = guardLayer;
	public static int waterMask = waterLayer;
	public static int playerClimbMask = solidMask;
	public static int playerContactMoveMask = solidMask;
	public static int playerContactCrouchMask = solidMask;
	public static int playerCollisionFrameMask = solidMask;
	public static int playerGrapleCastMask = solidMask;
	public static int playerClimbWaterTest = solidMask | waterLayer;
	public static int playerAimMask = ~(ignoreRaycastLayer | playerLayer | triggerLayer | effectLayer);
	public static int utilsSafePlaceMask = solidMask;
	public static int turtleMoveMask = solidMask;
	public static int projectileMask = ~(ignoreRaycastLayer | triggerLayer | effectLayer);
	public static int projectileFromGuardMask = projectileMask & ~guardLayer;
	public static int iaShootMask = ~(ignoreRaycastLayer | triggerLayer | effectLayer | guardLayer);
	public static int iaPlayerVisibilityMask = ~(ignoreRaycastLayer | triggerLayer | effectLayer | guardLayer);
	public static int iaCheckSurroundingsDetectMask = guardLayer;
	public static int iaCheckSurroundingsVisibilityMask = ~(ignoreRaycastLayer | triggerLayer | effectLayer | playerLayer);
	public static int mapCullMask = ignoreRaycastLayer | triggerLayer | effectLayer;

	static Camera activeCamera;

	public static GameObject Instantiate(string path)
	{
		return Instantiate(Resources.Load(path));
	}

	public static GameObject Instantiate(string path, Vector3 position, Quaternion rotation)
	{
		return Instantiate(Resources.Load(path), position, rotation);
	}

	public static GameObject Instantiate(Object original)
	{
		return (GameObject)Object.Instantiate(original);
	}

	public static GameObject Instantiate(Object original, Vector3 position, Quaternion rotation)
	{
		return (GameObject)Object.Instantiate(original, position, rotation);
	}

	static GameObject GetTagged(GameObject go, string tag)
	{
		for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
		{
			if (t.tag == tag)
			{
				return t.gameObject;
			}
		}
		return null;
	}

	public static GameObject GetPlayer(GameObject go)
	{
		return GetTagged(go, "Player");
	}

	public static GameObject GetGuard(GameObject go)
	{
		return GetTagged(go, "Guard");
	}

	public static GameObject GetTopParent(GameObject go)
	{
		return go.transform.root.gameObject;
	}

	public static string GetFullName(GameObject go)
	{
		Transform parent = go.transform.parent;
		return parent == null ? go.name : GetFullName(parent.gameObject) + "/" + go.name;
	}

	// The nearest tagged object among go and its parents, or the top parent when none is tagged.
	public static GameObject GetUpperTaggedObject(GameObject go)
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			if (t.tag != "Untagged")
			{
				return t.gameObject;
			}
		}
		return GetTopParent(go);
	}

	public static string UpperTag(GameObject go)
	{
		return GetUpperTaggedObject(go).tag;
	}

	// A level's objects stand under roots named after it: level, levelGenerated, levelColliders,
	// levelDynamic, levelTmp.
	public static string GetLevelOf(GameObject go)
	{
		string name = GetTopParent(go).name;
		foreach (string suffix in new string[] { "Generated", "Colliders", "Dynamic", "Tmp" })
		{
			if (name.EndsWith(suffix))
			{
				return name.Substring(0, name.Length - suffix.Length);
			}
		}
		return name;
	}

	public static string GetCurrentLevel()
	{
		return Application.loadedLevelName;
	}

	public static Transform GetDynamicTransform()
	{
		return GetDynamicTransform(string.Empty);
	}

	// The holder of what a level spawns at run time, destroyed when the level is unloaded.
	public static Transform GetDynamicTransform(string level)
	{
		string name = string.IsNullOrEmpty(level) ? "dynamic" : level + "Dynamic";
		GameObject holder = GameObject.Find(name);
		if (holder == null)
		{
			holder = new GameObject(name);
		}
		return holder.transform;
	}

	// Enables the given camera and disables the others.
	public static void SetActiveCamera(Camera camera)
	{
		foreach (Camera c in Camera.allCameras)
		{
			c.enabled = (c == camera);
		}
		camera.enabled = true;
		activeCamera = camera;
	}

	public static GameObject GetActiveCamera()
	{
		if (activeCamera != null && activeCamera.enabled)
		{
			return activeCamera.gameObject;
		}
		return Camera.main != null ? Camera.main.gameObject : null;
	}

	// 1 at the camera, falling to 0 at maxDistance from it.
	public static float PowerFromDistanceToCam(float maxDistance, Vector3 position)
	{
		GameObject cam = GetActiveCamera();
		if (cam == null)
		{
			return 0f;
		}
		return Mathf.Clamp01(1f - Vector3.Distance(cam.transform.position, position) / maxDistance);
	}

	// Sphere cast; point is the centre of the sphere where it stops.
	public static bool RaySphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, out Vector3 point, float distance, int mask)
	{
		bool contact = Physics.SphereCast(origin, radius, direction, out hit, distance, mask);
		point = origin + direction.normalized * (contact ? hit.distance : distance);
		return contact;
	}

	// Steps a capsule of the given radius and height back along direction until it stands free.
	public static bool CapsuleBackCast(Vector3 position, Vector3 direction, float radius, float height, float step, int nbSteps, out Vector3 safePos, int mask)
	{
		for (int i = 1; i <= nbSteps; i++)
		{
			safePos = position + direction.normalized * step * i;
			if (!Physics.CheckCapsule(safePos + Vector3.up * radius, safePos + Vector3.up * (height - radius), radius, mask))
			{
				return true;
			}
		}
		safePos = position;
		return false;
	}

	// The move from start to end is free when its part across direction, then its part along
	// direction, hit nothing.
	public static bool CheckTrajectory(Vector3 start, Vector3 direction, Vector3 end, int mask)
	{
		Vector3 along = Vector3.Dot(end - start, direction.normalized) * direction.normalized;
		Vector3 corner = end - along;
		return !Physics.Linecast(start, corner, mask) && !Physics.Linecast(corner, end, mask);
	}

	// After drowning: the hero is put back where he last stood on the ground.
	public static IEnumerator BackUp()
	{
		yield return new WaitForSeconds(2f);
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player != null)
		{
			MainCharacterControl control = player.GetComponent<MainCharacterControl>();
			control.SetPosition(control.GetLastGroundPosition(), control.GetLastGroundRotation());
		}
	}

	public static string FormatSeconds(float seconds)
	{
		int s = (int)seconds;
		return (s / 3600) + ":" + (s / 60 % 60).ToString("D2") + ":" + (s % 60).ToString("D2");
	}

	public static void OutlinedLabel(Rect rect, string text)
	{
		OutlinedLabel(rect, text, GUI.skin.label);
	}

	// A label with a dark outline, drawn four times shifted in the outline colour, then in its own.
	public static void OutlinedLabel(Rect rect, string text, GUIStyle style)
	{
		Color color = style.normal.textColor;
		style.normal.textColor = new Color(0f, 0f, 0f, color.a);
		GUI.Label(new Rect(rect.x - 1, rect.y, rect.width, rect.height), text, style);
		GUI.Label(new Rect(rect.x + 1, rect.y, rect.width, rect.height), text, style);
		GUI.Label(new Rect(rect.x, rect.y - 1, rect.width, rect.height), text, style);
		GUI.Label(new Rect(rect.x, rect.y + 1, rect.width, rect.height), text, style);
		style.normal.textColor = color;
		GUI.Label(rect, text, style);
	}

	public static bool OutlinedButton(Rect rect, string text)
	{
		bool pressed = GUI.Button(rect, string.Empty);
		OutlinedLabel(rect, text, GUI.skin.button);
		return pressed;
	}

	// A button the pad can press: the one whose id is padId is highlighted, and click presses it.
	public static bool PadButton(Rect rect, string text, int id, int padId, bool click)
	{
		GUIStyle style = GUI.skin.GetStyle(id == padId ? "PadHoverButton" : "PadButton");
		return GUI.Button(rect, text, style) || (id == padId && click);
	}

	public static bool PadToggle(Rect rect, bool value, string text, int id, int padId, bool click)
	{
		GUIStyle style = GUI.skin.GetStyle(id == padId ? "PadHoverButton" : "PadButton");
		return GUI.Toggle(rect, value, text, style) || (id == padId && click);
	}
}
