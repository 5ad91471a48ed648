// The base of the tests: a fresh engine and game state for each test, and the host's part of a run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected List<string> log = new List<string>();

	protected GameTest()
	{
		Engine.Reset();
		UnityEngine.Debug.output = log.Add;
		UnityEngine.Debug.isDebugBuild = false;
		SaveLoadManager.data = new SaveData();
		File.Delete("slot0.sav");
	}

	public void Dispose()
	{
		Engine.Reset();
		File.Delete("slot0.sav");
	}

	// Starts as the title scene does, holding the master manager; Awake has run on return.
	protected static MasterManager Boot()
	{
		Engine.SetLevel("titleMenu", () => UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager")));
		Engine.StartLevel("titleMenu");
		return MasterManager.Get();
	}

	// Registers a level holding a floor and the hero's spawn point.
	protected static void FloorLevel(string level)
	{
		Engine.SetLevel(level, () =>
		{
			GameObject floor = new GameObject("floor");
			floor.transform.parent = new GameObject(level + "Colliders").transform;
			floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
			floor.transform.position = new Vector3(0f, -0.5f, 0f);
			GameObject spawn = new GameObject("playerSpawn");
			spawn.tag = "PlayerSpawn";
			spawn.transform.parent = new GameObject(level + "Generated").transform;
			spawn.transform.position = new Vector3(0f, 0.5f, 0f);
		});
	}

	// Boots, then loads the level through the story as a new game does, and waits for its fade.
	protected static GameObject BootInLevel(string level)
	{
		FloorLevel(level);
		Boot();
		Engine.Run(5);
		StoryManager.Get().LoadLevel(level);
		Engine.Run(120);
		return GameObject.FindGameObjectWithTag("Player");
	}

	// Boots into the level and waits for its fade-in to end, when the hero reads input again.
	protected static GameObject PlayInLevel(string level)
	{
		GameObject hero = BootInLevel(level);
		Engine.Run(60);
		return hero;
	}

	// Presses a key for one frame.
	protected static void Key(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.Step();
	}

	// A box collider placed in the scene as a level holds it (a trigger on the triggers layer, 12).
	protected static GameObject Box(string name, Vector3 position, Vector3 size, string tag = "Untagged", bool trigger = false)
	{
		GameObject go = new GameObject(name);
		go.tag = tag;
		go.layer = trigger ? 12 : 0;
		go.transform.position = position;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = trigger;
		return go;
	}

	protected static void Press(string button)
	{
		Input.SetButton(button, true);
		Engine.Step();
		Input.SetButton(button, false);
		Engine.Step();
	}

	// The texts drawn in the last frame.
	protected static List<string> Screen()
	{
		return GUI.lastFrame.Where(r => r.kind != "texture").Select(r => r.text).Distinct().ToList();
	}

	// The texts of the buttons drawn in the last frame, in drawing order.
	protected static List<string> Buttons()
	{
		return GUI.lastFrame.Where(r => r.kind == "button" && r.text != string.Empty).Select(r => r.text).ToList();
	}

	protected List<string> Exceptions()
	{
		return log.Where(l => l.StartsWith("Exception") || l.StartsWith("Error")).ToList();
	}
}
