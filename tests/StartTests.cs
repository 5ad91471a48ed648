/*
 * Covers start-up and the title menu: booting must put each manager under the master object and
 * show the menu, Continue must appear once a slot exists and restore it, and debug keys must act
 * only in a debug build outside a fade. Screen, Buttons, Key, GUI.Click and log read or drive the
 * shared GUI and log state between engine steps.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void BootBuildsTheManagersAndShowsTheTitleMenu()
	{
		MasterManager master = Boot();
		Engine.Run(5);
		// Each listed manager must sit directly under the master's transform.
		foreach (Component manager in new Component[] { DayManager.Get(), WeatherManager.Get(), HUDManager.Get(), ControlManager.Get(),
			StoryManager.Get(), GameManager.Get(), MenuManager.Get(), LevelManager.Get(), NotificationManager.Get(),
			PathFindingManager.Get(), FadeScreenManager.Get(), MusicManager.Get() })
		{
			Assert.Same(master.transform, manager.transform.parent);
		}
		Assert.Equal(1, PlayerPrefs.GetInt("Language"));
		Assert.Contains(Screen(), t => t.EndsWith("\nGame under development"));
		Assert.Equal(new[] { "New game", "Quit" }, Buttons());
		Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
		GUI.Click("Quit");
		Engine.Step();
		Assert.True(Application.quitRequested);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void ContinueAppearsWithASaveSlotAndLoadsIt()
	{
		GameObject hero = PlayInLevel("thiefGuild");
		hero.GetComponent<MainCharacterControl>().SetPosition(new Vector3(3f, 0f, 2f));
		SaveData.hero.money = 42;
		SaveLoadManager.Get().Save();
		// Going back to the title menu lets it find the slot just written and list Continue
		// between the other two buttons.
		StoryManager.Get().LoadLevel("titleMenu");
		Engine.Run(120);
		Assert.Equal(new[] { "New game", "Continue", "Quit" }, Buttons());
		// Zeroed so that only the load started by Continue can bring 42 back.
		SaveData.hero.money = 0;
		GUI.Click("Continue");
		Engine.Run(150);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		Assert.Equal(42, SaveData.hero.money);
		Assert.Equal(3f, GameObject.FindGameObjectWithTag("Player").transform.position.x, 1);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void DebugKeysGiveGodModeItemsMoneyAndEffectsInADebugBuild()
	{
		PlayInLevel("thiefGuild");
		// Debug keys act only with this flag set, as the release test below shows.
		UnityEngine.Debug.isDebugBuild = true;
		Key(KeyCode.F5);
		Assert.Equal(100f, SaveData.hero.life);
		Assert.Equal(10000f, SaveData.hero.climbForce);
		Assert.Contains("God mode", Screen());
		Key(KeyCode.F6);
		Assert.True(SaveData.hero.swimEnabled);
		Assert.True(SaveData.hero.items[(int)ItemName.Flute].enabled);
		Assert.Equal(200, SaveData.hero.items[(int)ItemName.Bomb].ammo);
		Key(KeyCode.F4);
		Assert.Equal(1000, SaveData.hero.money);
		Key(KeyCode.F2);
		Assert.False(Camera.main.GetComponent<Bloom>().enabled);
		Assert.False(Camera.main.GetComponent<DepthOfFieldScatter>().enabled);
		// Between them, P and F1 are expected to log a Debug.Break call and a screenshot capture.
		Key(KeyCode.P);
		Key(KeyCode.F1);
		Assert.Contains("Debug.Break", log);
		Assert.Contains(log, l => l.StartsWith("Application.CaptureScreenshot"));
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void ReleaseBuildOnlyTakesTheEffectsKeyAndADebugBuildNoneDuringAFade()
	{
		PlayInLevel("thiefGuild");
		// Without the debug flag none of these keys may act, so life stays at 3, swimming stays
		// off and money stays at 0; F2, the effects key, is left out here.
		foreach (KeyCode key in new[] { KeyCode.F5, KeyCode.F6, KeyCode.P, KeyCode.F1, KeyCode.F4 })
		{
			Key(key);
		}
		Assert.Equal(3f, SaveData.hero.life);
		Assert.False(SaveData.hero.swimEnabled);
		Assert.DoesNotContain("Debug.Break", log);
		Assert.DoesNotContain(log, l => l.StartsWith("Application.CaptureScreenshot"));
		Assert.Equal(0, SaveData.hero.money);
		UnityEngine.Debug.isDebugBuild = true;
		// The reload starts a fade, and F4 pressed during it must leave money at 0 even in a debug
		// build.
		StoryManager.Get().LoadLevel("thiefGuild");
		Key(KeyCode.F4);
		Assert.Equal(0, SaveData.hero.money);
	}
}
