/*
 * Shows messages over the game: queued notifications, each for a few seconds; the name of the
 * zone entered and of the map point found; a hint and a help text that stay until cleared; and the
 * help of the weapon wheel.
 */
using UnityEngine;
using System.Collections.Generic;

public class NotificationManager : MonoBehaviour
{
	public GUISkin skin;
	public float notifDuration = 3f;
	public int notifShown = 4;
	public float titleDuration = 4f;

	/// <summary>
	/// A queued message; a shownAt of -1 means it has not been on screen yet, so its time has not
	/// started.
	/// </summary>
	class Notif
	{
		public string text;
		public float shownAt = -1f;
	}

	List<Notif> notifs = new List<Notif>();
	string location = string.Empty;
	/// <summary>
	/// Starting 100 seconds in the past keeps the title hidden at start, since now minus -100 is
	/// past the 4-second titleDuration.
	/// </summary>
	float locationTime = -100f;
	string mapPoint = string.Empty;
	float mapPointTime = -100f;
	string hint = string.Empty;
	string help = string.Empty;

	public static NotificationManager Get()
	{
		GameObject g = GameObject.FindGameObjectWithTag("NotificationManager");
		if (g == null)
		{
			g = (GameObject)(Instantiate(Resources.Load("Prefabs/Utils/Managers/notificationManager")));
		}
		return g.GetComponent<NotificationManager>();
	}

	public void AddNotif(string text)
	{
		Debug.Log("Notification: " + text);
		notifs.Add(new Notif { text = text });
	}

	public void SetLocation(string text)
	{
		location = text;
		// Real time is used, so a title still fades out while the game's time scale is slowed or
		// stopped.
		locationTime = Time.realtimeSinceStartup;
	}

	public void SetMapPoint(string text)
	{
		mapPoint = text;
		mapPointTime = Time.realtimeSinceStartup;
	}

	public void SetHint(string text)
	{
		hint = text;
	}

	public void ClearHint()
	{
		hint = string.Empty;
	}

	public void SetHelp(string key)
	{
		// The text is looked up once, when the help is set, and is kept as it is until cleared.
		help = MasterManager.Get().globalLocalization.GetLine(key);
	}

	public void ClearHelp()
	{
		help = string.Empty;
	}

	// Drawn from HUDManager.OnGUI while the weapon wheel is open.
	public void DisplayWeaponSelectionHelp()
	{
		float w = Screen.width, h = Screen.height;
		skin.label.alignment = TextAnchor.LowerCenter;
		Utils.OutlinedLabel(new Rect(0.1f * w, 0.8f * h, 0.8f * w, 0.15f * h), MasterManager.Get().globalLocalization.GetLine("weaponSelectionHelp"), skin.label);
		// The skin's label style is shared with OnGUI, so its alignment is put back to UpperLeft
		// after drawing.
		skin.label.alignment = TextAnchor.UpperLeft;
	}

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		// Only messages already shown can expire; queued ones wait however long it takes. With
		// notifShown 4 and six added at once, the first four are stamped now, removed after 3
		// seconds, and the last two are stamped on the next Update.
		notifs.RemoveAll(n => n.shownAt >= 0f && now - n.shownAt > notifDuration);
		// Only the first notifShown entries get a start time, matching the rows OnGUI draws.
		for (int i = 0; i < notifs.Count && i < notifShown; i++)
		{
			if (notifs[i].shownAt < 0f)
			{
				notifs[i].shownAt = now;
			}
		}
	}

	void OnGUI()
	{
		// Nothing is drawn while a menu is open, but Update keeps running, so notifications can
		// expire behind the menu.
		if (GameManager.GetGameState() == GameManager.GameState.Menu)
		{
			return;
		}
		float w = Screen.width, h = Screen.height;
		// Font sizes scale with the screen height through the master manager's factor.
		float f = MasterManager.fontFactor * h;
		float now = Time.realtimeSinceStartup;
		GUI.skin = skin;
		GUI.depth = 3;

		skin.label.fontSize = (int)(28 * f);
		skin.label.alignment = TextAnchor.UpperRight;
		for (int i = 0; i < notifs.Count && i < notifShown; i++)
		{
			// Rows stack downward from 10% of the height, 5% apart, right-aligned in the right
			// half of the screen.
			Utils.OutlinedLabel(new Rect(0.5f * w, 0.1f * h + i * 0.05f * h, 0.49f * w, 0.05f * h), notifs[i].text, skin.label);
		}

		skin.label.alignment = TextAnchor.MiddleCenter;
		skin.label.fontSize = (int)(60 * f);
		if (now - locationTime < titleDuration)
		{
			Utils.OutlinedLabel(new Rect(0f, 0.2f * h, w, 0.1f * h), location, skin.label);
		}
		skin.label.fontSize = (int)(40 * f);
		if (now - mapPointTime < titleDuration)
		{
			Utils.OutlinedLabel(new Rect(0f, 0.3f * h, w, 0.08f * h), mapPoint, skin.label);
		}

		skin.label.fontSize = (int)(28 * f);
		skin.label.alignment = TextAnchor.LowerCenter;
		if (hint != string.Empty)
		{
			Utils.OutlinedLabel(new Rect(0.1f * w, 0.55f * h, 0.8f * w, 0.1f * h), hint, skin.label);
		}
		if (help != string.Empty)
		{
			Utils.OutlinedLabel(new Rect(0.1f * w, 0.65f * h, 0.8f * w, 0.1f * h), help, skin.label);
		}
		// The shared label style's alignment is reset for the next user of the skin.
		skin.label.alignment = TextAnchor.UpperLeft;
	}
}
