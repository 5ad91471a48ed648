/*
 * The menus: the title menu (new game, continue from the save slot, quit), the in-game menu
 * (resume, back to the title) and the save menu of a save point (save, back). Opening a menu puts
 * the game in its menu state; leaving it puts the game back. A new game starts from a fresh game
 * state. The pad moves with the vertical axis and presses with Fire1 or Jump; the mouse works too.
 * A menu asked for while a level loads opens once the load is over (the loader puts the game back
 * in play when it ends), and a level load closes the menu left open in the level before.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuManager : MonoBehaviour
{
	public enum MenuState { None, Main, InGame, Save }

	public GUISkin skin;

	MenuState state = MenuState.None;
	MenuState pending = MenuState.None;
	int padId = 0;
	float vertical = 0f;
	bool click = false;

	public static MenuManager Get()
	{
		GameObject g = GameObject.FindGameObjectWithTag("MenuManager");
		if (g == null)
		{
			g = (GameObject)(Instantiate(Resources.Load("Prefabs/Utils/Managers/menuManager")));
		}
		return g.GetComponent<MenuManager>();
	}

	public MenuState GetState()
	{
		return state;
	}

	public void RunMainMenu()
	{
		Open(MenuState.Main);
	}

	public void RunInGameMenu()
	{
		Open(MenuState.InGame);
	}

	public void RunSaveMenu()
	{
		Open(MenuState.Save);
	}

	public void QuitMenu()
	{
		state = MenuState.None;
		GameManager.SetGameGameState();
	}

	void Open(MenuState newState)
	{
		if (GameManager.GetGameState() == GameManager.GameState.Loading)
		{
			pending = newState;
			return;
		}
		pending = MenuState.None;
		state = newState;
		padId = 0;
		GameManager.SetMenuGameState();
	}

	List<string> GetEntries()
	{
		List<string> entries = new List<string>();
		if (state == MenuState.Main)
		{
			entries.Add("newGame");
			if (SaveLoadManager.Get().HasSave())
			{
				entries.Add("continue");
			}
			entries.Add("quit");
		}
		else if (state == MenuState.InGame)
		{
			entries.Add("resume");
			entries.Add("backToTitle");
		}
		else if (state == MenuState.Save)
		{
			entries.Add("save");
			entries.Add("back");
		}
		return entries;
	}

	void Choose(string entry)
	{
		Debug.Log("Menu " + entry);
		if (entry == "newGame")
		{
			QuitMenu();
			// A new game starts from a fresh game state, whatever was played before (a dead hero would
			// die again), with the base flags the story gives at its start.
			SaveLoadManager.data = new SaveData();
			StoryManager.Get().SendMessage("Start");
			StoryManager.Get().LoadLevel("thiefGuild");
		}
		else if (entry == "continue")
		{
			QuitMenu();
			SaveLoadManager.Get().Load();
		}
		else if (entry == "quit")
		{
			Application.Quit();
		}
		else if (entry == "backToTitle")
		{
			QuitMenu();
			StoryManager.Get().LoadLevel("titleMenu");
		}
		else if (entry == "save")
		{
			SaveLoadManager.Get().Save();
			NotificationManager.Get().AddNotif(MasterManager.Get().globalLocalization.GetLine("save"));
			QuitMenu();
		}
		else
		{
			QuitMenu();
		}
	}

	void OnLevelWasLoaded(int level)
	{
		state = MenuState.None;
	}

	void Update()
	{
		if (pending != MenuState.None && GameManager.GetGameState() != GameManager.GameState.Loading)
		{
			Open(pending);
		}
		if (state == MenuState.None)
		{
			return;
		}
		if (Input.GetAxisRaw("Vertical") > 0.5f && vertical <= 0.5f)
		{
			padId--;
		}
		if (Input.GetAxisRaw("Vertical") < -0.5f && vertical >= -0.5f)
		{
			padId++;
		}
		vertical = Input.GetAxisRaw("Vertical");
		click = Input.GetButtonDown("Fire1") || Input.GetButtonDown("Jump");
	}

	void OnGUI()
	{
		if (state == MenuState.None)
		{
			return;
		}
		float w = Screen.width, h = Screen.height;
		GUI.skin = skin;
		GUI.depth = 0;
		skin.GetStyle("PadButton").fontSize = (int)(40 * MasterManager.fontFactor * h);
		skin.GetStyle("PadHoverButton").fontSize = (int)(44 * MasterManager.fontFactor * h);

		List<string> entries = GetEntries();
		padId = (padId % entries.Count + entries.Count) % entries.Count;
		string chosen = null;
		for (int i = 0; i < entries.Count; i++)
		{
			Rect rect = new Rect(0.35f * w, 0.4f * h + i * 0.1f * h, 0.3f * w, 0.08f * h);
			if (Utils.PadButton(rect, MasterManager.Get().globalLocalization.GetLine(entries[i]), i, padId, click) && chosen == null)
			{
				chosen = entries[i];
			}
		}
		click = false;
		if (chosen != null)
		{
			Choose(chosen);
		}
	}
}
