/*
 * Checks the title and in-game menus: a new game fading into its first level, a fresh start after
 * a death, pausing and resuming, the pause under a dialog, going back to the title, pad
 * navigation, and the save point's menu writing slot0.sav. Each test clicks with GUI.Click and
 * reads the buttons drawn in the last frame and the GameManager states.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	[Fact]
	public void NewGameFadesToTheFirstLevelWithTheHeroAtItsSpawn()
	{
		// New game loads thiefGuild, so it is registered as a floor level before the boot.
		FloorLevel("thiefGuild");
		Boot();
		Engine.Run(5);
		GUI.Click("New game");
		Engine.Run(10);
		Assert.Equal(GameManager.GameState.Loading, GameManager.GetGameState());
		// Ten frames in, the game is Loading and the fade has begun; 150 frames later the hero
		// stands at the spawn's x and z and the fade is back at 1.
		Assert.True(FadeScreenManager.Get().GetFactor() < 1f);
		Engine.Run(150);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		Vector3 hero = GameObject.FindGameObjectWithTag("Player").transform.position;
		Assert.Equal(0f, new Vector2(hero.x, hero.z).magnitude, 2);
		Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
		Assert.Equal(1f, FadeScreenManager.Get().GetFactor());
		Assert.Empty(Buttons());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void NewGameAfterADeathStartsAFreshGame()
	{
		PlayInLevel("thiefGuild");
		SaveData.hero.money = 500;
		// Emptied life ends the game, and the title menu must be back within 250 frames.
		SaveData.hero.life = 0f;
		Engine.Run(250);
		Assert.Equal("titleMenu", Application.loadedLevelName);
		GUI.Click("New game");
		Engine.Run(300);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		Assert.Equal(3f, SaveData.hero.life);
		Assert.Equal(0, SaveData.hero.money);
		// The new game resets life to 3 and money to 0, and its story holds tutorial5.
		Assert.True(SaveData.story.ContainsKey("tutorial5"));
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void InGameMenuPausesAndResumeOrStartGivesTheGameBack()
	{
		PlayInLevel("thiefGuild");
		Press("Start");
		Assert.Equal(new[] { "Resume", "Back to title" }, Buttons());
		Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
		Assert.Equal(0f, Time.timeScale);
		GUI.Click("Resume");
		Engine.Run(2);
		Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Buttons());
		Press("Start");
		// Pressing Start twice opens the menu and closes it again, leaving the game at full speed.
		Press("Start");
		Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void InGameMenuKeepsTheTimeScaleOfAPausedDialog()
	{
		PlayInLevel("thiefGuild");
		// The dialog played with true leaves time at 0 after the menu resumes; only the level load
		// brings back 1.
		MasterManager.GetDialogPlayer().Play("talDefault", true);
		Engine.Step();
		Press("Start");
		GUI.Click("Resume");
		Engine.Step();
		Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
		Assert.Equal(0f, Time.timeScale);
		StoryManager.Get().LoadLevel("thiefGuild");
		Engine.Run(150);
		Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void BackToTitleReachesTheTitleMenuWhichStartDoesNotClose()
	{
		PlayInLevel("thiefGuild");
		Press("Start");
		GUI.Click("Back to title");
		Engine.Run(150);
		Assert.Equal("titleMenu", Application.loadedLevelName);
		Assert.Null(GameObject.FindGameObjectWithTag("Player"));
		Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
		// On the title, Start leaves the title menu open.
		Press("Start");
		Assert.Equal(new[] { "New game", "Quit" }, Buttons());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void PadMovesThroughTheEntriesWrappingAroundAndPressesWithFire1()
	{
		PlayInLevel("thiefGuild");
		Press("Start");
		// Up from the first entry wraps round to Back to title, which Fire1 presses; the press is
		// logged as Menu backToTitle.
		Input.SetAxis("Vertical", 1f);
		Engine.Step();
		Input.SetAxis("Vertical", 0f);
		Press("Fire1");
		Assert.Contains("Menu backToTitle", log);
	}

	[Fact]
	public void SavePointOpensTheSaveMenuWhoseSaveWritesTheSlot()
	{
		GameObject hero = PlayInLevel("thiefGuild");
		GameObject savePoint = new GameObject("savePoint");
		savePoint.tag = "SavePoint";
		savePoint.transform.position = hero.transform.position;
		// A SavePoint trigger at the hero's position shows Save, and Fire1 opens its menu.
		savePoint.AddComponent<SphereCollider>().isTrigger = true;
		Engine.Run(2);
		Assert.Contains("Save", Screen());
		Press("Fire1");
		Assert.Equal(new[] { "Save", "Back" }, Buttons());
		GUI.Click("Back");
		Engine.Step();
		// Back writes nothing; ten frames later Fire1 opens the menu again.
		Assert.False(File.Exists("slot0.sav"));
		Engine.Run(10);
		Press("Fire1");
		GUI.Click("Save");
		Engine.Step();
		// Save writes the slot, gives play back at full speed and sets the firstSaveDone story
		// key.
		Assert.True(File.Exists("slot0.sav"));
		Assert.Equal(GameManager.GameState.Game, GameManager.GetGameState());
		Assert.Equal(1f, Time.timeScale);
		Assert.True(SaveData.story.ContainsKey("firstSaveDone"));
		Assert.Empty(Exceptions());
	}
}
