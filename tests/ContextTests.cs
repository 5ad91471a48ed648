/*
 * Checks the hero's contextual actions in a played level. Triggers tagged Door, Switch, Chest,
 * NPC, Text or SavePoint set the control's action while the hero stands in them, and Act performs
 * that action. Results are read from the action value, open states, story keys in SaveData and the
 * dialog player's current key. The hero is moved with SetPosition and given a few frames to
 * register the new trigger before acting.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ContextTests : GameTest
{
	// The hero's contextual action (Fire1) on whatever trigger he stands in.
	static void Act()
	{
		Engine.Step();
		Press("Fire1");
	}

	/// <summary>
	/// Key of the line the shared dialog player is currently showing.
	/// </summary>
	static string DialogKey()
	{
		return MasterManager.GetDialogPlayer().GetDialog().GetCurrentKey();
	}

	[Fact]
	public void ADoorOpenedByItsSwitch()
	{
		GameObject hero = PlayInLevel("lvl");
		MainCharacterControl control = hero.GetComponent<MainCharacterControl>();
		Switch sw = Box("switch", new Vector3(5f, 1f, 0f), new Vector3(1f, 2f, 1f), "Switch", true).AddComponent<Switch>();
		// The door trigger covers the hero's start, so OpenDoor is offered at once; its
		// untriggered panel child is the collider that opening disables.
		GameObject doorObject = Box("door", new Vector3(0f, 1f, 0.5f), new Vector3(2f, 2f, 1.5f), "Door", true);
		Door door = doorObject.AddComponent<Door>();
		door.doorSwitch = sw;
		BoxCollider panel = Box("panel", new Vector3(0f, 1f, 1.5f), new Vector3(2f, 2f, 0.2f)).GetComponent<BoxCollider>();
		panel.transform.parent = doorObject.transform;
		Engine.Run(2);
		Assert.Equal(Action.OpenDoor, control.action);
		// Before the switch is used, acting on the door only opens the closedDoor dialog, and play
		// is then resumed by hand.
		Act();
		Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
		Assert.Equal("closedDoor", DialogKey());
		Assert.False(door.IsOpened());
		GameManager.SetPlayInGameState();
		control.SetPosition(new Vector3(5f, 0f, 0f));
		Engine.Run(10);
		Assert.Equal(Action.OpenSwitch, control.action);
		// Using the switch must open both the switch and its door, disable the panel and store
		// doorOpened.
		Act();
		Assert.True(sw.IsOpened());
		Assert.True(door.IsOpened());
		Assert.False(panel.enabled);
		Assert.True(SaveData.story.ContainsKey("doorOpened"));
		Engine.Step();
		// Once everything is open, no action is offered.
		Assert.Equal(Action.None, control.action);
		// The door is destroyed and rebuilt without a switch; the doorOpened story key alone must
		// keep the new panel disabled.
		UnityEngine.Object.Destroy(doorObject);
		Engine.Step();
		GameObject reloaded = Box("door", new Vector3(0f, 1f, 0.5f), new Vector3(2f, 2f, 1.5f), "Door", true);
		BoxCollider reloadedPanel = Box("panel", new Vector3(0f, 1f, 1.5f), new Vector3(2f, 2f, 0.2f)).GetComponent<BoxCollider>();
		reloadedPanel.transform.parent = reloaded.transform;
		reloaded.AddComponent<Door>();
		Engine.Step();
		Assert.False(reloadedPanel.enabled);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void AKeyedSwitchWaitsForTheKeyFoundInAChest()
	{
		GameObject hero = PlayInLevel("lvl");
		MainCharacterControl control = hero.GetComponent<MainCharacterControl>();
		Switch gate = Box("gate", Vector3.up, new Vector3(1f, 2f, 1f), "Switch", true).AddComponent<Switch>();
		// The gate needs gold. The locked chest needs silver, which the hero never gets, and the
		// other chest holds gold.
		gate.key = "gold";
		Chest locked = new GameObject("locked").AddComponent<Chest>();
		locked.key = "silver";
		Box("lid", new Vector3(-5f, 1f, 0f), Vector3.one * 2f, "Chest", true).transform.parent = locked.transform;
		Chest chest = new GameObject("chest").AddComponent<Chest>();
		chest.content = "gold";
		Box("lid", new Vector3(5f, 1f, 0f), Vector3.one * 2f, "Chest", true).transform.parent = chest.transform;
		Engine.Run(2);
		// Without the key, acting on the gate only opens the keySwitch dialog.
		Act();
		Assert.Equal("keySwitch", DialogKey());
		Assert.False(gate.IsOpened());
		GameManager.SetPlayInGameState();
		control.SetPosition(new Vector3(-5f, 0f, 0f));
		Engine.Run(10);
		Assert.Equal(Action.OpenChest, control.action);
		Act();
		Assert.False(locked.IsOpened());
		control.SetPosition(new Vector3(5f, 0f, 0f));
		Engine.Run(10);
		Act();
		// Opening the gold chest stores goldFound, and an opened chest then offers no action.
		Assert.True(chest.IsOpened());
		Assert.True(SaveData.story.ContainsKey("goldFound"));
		Engine.Run(2);
		Assert.Equal(Action.None, control.action);
		control.SetPosition(Vector3.zero);
		Engine.Run(10);
		Act();
		Assert.True(gate.IsOpened());
		// With the key, the gate opens without a dialog, so the game stays in Play.
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void SpeaksToPeopleAndReadsSigns()
	{
		GameObject hero = PlayInLevel("lvl");
		MainCharacterControl control = hero.GetComponent<MainCharacterControl>();
		// The mute NPC has no npcName and must offer no action; the panel's larger trigger reaches
		// the hero at the start.
		NPC mute = new GameObject("mute").AddComponent<NPC>();
		Box("ear", new Vector3(-5f, 1f, 0f), Vector3.one * 2f, "NPC", true).transform.parent = mute.transform;
		NPC panel = new GameObject("panel").AddComponent<NPC>();
		panel.npcName = "constructionPanel";
		panel.transform.position = new Vector3(1.5f, 0f, 0f);
		Box("ear", new Vector3(1.5f, 1f, 0f), Vector3.one * 3.5f, "NPC", true).transform.parent = panel.transform;
		Text sign = new GameObject("sign").AddComponent<Text>();
		Box("face", new Vector3(5f, 1f, 0f), Vector3.one * 2f, "Text", true).transform.parent = sign.transform;
		Engine.Run(2);
		Assert.Contains("Speak", Screen());
		Act();
		Assert.Equal("constructionPanel", DialogKey());
		Engine.Run(20);
		// While talking, the panel turns toward the hero, who stands on its -x side.
		Assert.True(Vector3.Dot(panel.transform.forward, Vector3.left) > 0.9f);
		// Two presses get through the panel's dialog and back to play.
		Press("Fire1");
		Press("Fire1");
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		control.SetPosition(new Vector3(-5f, 0f, 0f));
		Engine.Run(10);
		Assert.Equal(Action.None, control.action);
		control.SetPosition(new Vector3(5f, 0f, 0f));
		Engine.Run(10);
		Act();
		Engine.Run(40);
		Assert.Equal("sign", DialogKey());
		Assert.Contains("A worn sign. The words have faded.", Screen());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void SavesAtASavePoint()
	{
		GameObject hero = PlayInLevel("lvl");
		Box("savePoint", Vector3.up, Vector3.one * 2f, "SavePoint", true);
		Engine.Run(2);
		Assert.Equal(Action.Save, hero.GetComponent<MainCharacterControl>().action);
		Act();
		// Saving must switch the game state to Menu and record firstSaveDone.
		Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
		Assert.True(SaveData.story.ContainsKey("firstSaveDone"));
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void CallsTheTurtleInDeepWaterAndLeavesIt()
	{
		GameObject hero = PlayInLevel("lvl");
		MainCharacterControl control = hero.GetComponent<MainCharacterControl>();
		SaveData.hero.swimEnabled = true;
		// Deep water at y -2, with swimming enabled, puts the hero in Swim and offers the turtle.
		control.SetPosition(new Vector3(30f, -2f, 0f));
		Engine.Run(20);
		Assert.Equal(MainCharacterControl.State.Swim, control.GetState());
		Assert.Equal(Action.Turtle, control.action);
		Press("Fire1");
		Assert.Equal(MainCharacterControl.State.Turtle, control.GetState());
		// Riding parents the hero under the turtle, so the turtle is found from the hero's root.
		TurtleControl turtle = hero.transform.root.GetComponent<TurtleControl>();
		Assert.NotNull(turtle);
		Input.SetAxis("Vertical", 1f);
		Engine.Run(50);
		Assert.True(hero.transform.position.z > 5f);
		Assert.Equal(Action.Swim, control.action);
		// Leaving jumps off and unparents the hero; the abandoned turtle must be destroyed within
		// 300 frames (6 s).
		Press("Fire1");
		Assert.Equal(MainCharacterControl.State.Jump, control.GetState());
		Assert.Null(hero.transform.parent);
		Input.SetAxis("Vertical", 0f);
		Engine.Run(300);
		Assert.False(turtle);
		Assert.Empty(Exceptions());
	}
}
