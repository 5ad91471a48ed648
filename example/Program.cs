// The start: does the host's part and no more. It loads the level titleMenu, whose scene holds the
// master manager, steps frames, plays scripted input, and prints the log and the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = 600;
		string script = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--frames")
			{
				frames = int.Parse(args[++i]);
			}
			else if (args[i] == "--debug")
			{
				UnityEngine.Debug.isDebugBuild = true;
			}
			else
			{
				script = args[i];
			}
		}
		Dictionary<int, List<string[]>> input = new Dictionary<int, List<string[]>>();
		if (script != null)
		{
			foreach (string line in File.ReadAllLines(script))
			{
				string[] words = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length < 2 || words[0].StartsWith("#"))
				{
					continue;
				}
				int frame = int.Parse(words[0]);
				if (!input.ContainsKey(frame))
				{
					input[frame] = new List<string[]>();
				}
				input[frame].Add(words.Skip(1).ToArray());
			}
		}

		UnityEngine.Debug.output = text => Console.WriteLine(Time.frameCount.ToString().PadLeft(5) + "  " + text);
		PlayerPrefs.path = "PlayerPrefs.txt";
		Engine.SetLevel("titleMenu", () => UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager")));
		Engine.SetLevel("thiefGuild", BuildThiefGuild);
		Engine.StartLevel("titleMenu");

		string lastScreen = null;
		List<KeyCode> keysUp = new List<KeyCode>();
		for (int frame = 1; frame <= frames && !Application.quitRequested; frame++)
		{
			foreach (KeyCode key in keysUp)
			{
				Input.SetKey(key, false);
			}
			keysUp.Clear();
			List<string[]> actions;
			if (input.TryGetValue(frame, out actions))
			{
				foreach (string[] a in actions)
				{
					Console.WriteLine(frame.ToString().PadLeft(5) + "  > " + string.Join(" ", a));
					Apply(a, keysUp);
				}
			}
			Engine.Step();
			string screen = Screen(GUI.lastFrame);
			if (screen != lastScreen)
			{
				Console.WriteLine(frame.ToString().PadLeft(5) + "  --- screen ---");
				Console.Write(screen);
				lastScreen = screen;
			}
		}
		return 0;
	}

	// "press Fire1", "release Fire1", "axis Vertical -1", "click New game", "key F4" (pressed for one frame).
	static void Apply(string[] a, List<KeyCode> keysUp)
	{
		string arg = a.Length > 1 ? a[1] : string.Empty;
		switch (a[0])
		{
			case "press": Input.SetButton(arg, true); break;
			case "release": Input.SetButton(arg, false); break;
			case "axis":
				string[] parts = arg.Split(' ');
				Input.SetAxis(parts[0], float.Parse(parts[1], CultureInfo.InvariantCulture));
				break;
			case "click":
				if (!GUI.Click(arg))
				{
					Console.WriteLine("      (nothing to click named \"" + arg + "\")");
				}
				break;
			case "key":
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), arg);
				Input.SetKey(key, true);
				keysUp.Add(key);
				break;
		}
	}

	// The text of a frame: each label, box, button and toggle, once (outlined labels draw five times).
	static string Screen(List<GUIRecord> records)
	{
		List<string> lines = new List<string>();
		GUIRecord last = null;
		foreach (GUIRecord r in records.Where(r => r.kind != "texture" && r.text != string.Empty))
		{
			if (last != null && last.text == r.text && Math.Abs(last.rect.x - r.rect.x) <= 2 && Math.Abs(last.rect.y - r.rect.y) <= 2)
			{
				continue;
			}
			lines.Add("        " + r);
			last = r;
		}
		return string.Join(string.Empty, lines.Select(l => l + "\n"));
	}

	// What the example's thiefGuild holds: a floor and the hero's spawn point.
	static void BuildThiefGuild()
	{
		GameObject colliders = new GameObject("thiefGuildColliders");
		GameObject floor = new GameObject("floor");
		floor.transform.parent = colliders.transform;
		floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
		floor.transform.position = new Vector3(0f, -0.5f, 0f);
		GameObject generated = new GameObject("thiefGuildGenerated");
		GameObject spawn = new GameObject("playerSpawn");
		spawn.tag = "PlayerSpawn";
		spawn.transform.parent = generated.transform;
		spawn.transform.position = new Vector3(0f, 0.5f, 0f);
	}
}
