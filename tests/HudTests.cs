/*
 * Checks what the HUD draws by reading GUI.lastFrame: textures counted by name through Drawn, and
 * texts through Screen. Each test sets SaveData or NotificationManager values directly and runs a
 * few frames. It then compares the life icons, climb-force bar, money, ammo and played time, the
 * notifications, the zone and map point names, and the hints and help. It also checks that the HUD
 * is hidden under the menus and in cut scenes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HudTests : GameTest
{
	static int Drawn(string texture)
	{
		// Texture records carry the texture's name between angle brackets, so lifeTex matches
		// <lifeTex>.
		return GUI.lastFrame.Count(r => r.kind == "texture" && r.text == "<" + texture + ">");
	}

	[Fact]
	public void HudShowsLifeClimbForceCountingMoneyAmmoAndPlayedTime()
	{
		PlayInLevel("thiefGuild");
		SaveData.hero.lifeMax = 4f;
		SaveData.hero.life = 2f;
		SaveData.hero.money = 12;
		SaveData.controls.secondary = ItemName.Arrow;
		SaveData.hero.items[(int)ItemName.Arrow].ammo = 7;
		UnityEngine.Debug.isDebugBuild = true;
		Engine.Run(10);
		Assert.Contains("5", Screen());
		Engine.Run(20);
		SaveData.hero.climbForce = 1f;
		Engine.Step();
		// One life icon per point of lifeMax: 4 after lifeMax was set to 4, although life is 2.
		Assert.Equal(4, Drawn("lifeTex"));
		// The bar is 8 percent of the screen width times the climb force over 5; at force 1 on a
		// 1000-pixel-wide screen, that is 16 pixels.
		float force = 0.08f * UnityEngine.Screen.width * SaveData.hero.climbForce / 5f;
		// Any texture within half a pixel of that width passes.
		Assert.Contains(GUI.lastFrame, r => r.kind == "texture" && Mathf.Abs(r.rect.width - force) < 0.5f);
		Assert.Contains("12", Screen());
		Assert.Equal(1, Drawn("arrowIcon"));
		Assert.Contains("7", Screen());
		Assert.Contains(Utils.FormatSeconds(SaveData.playedTime), Screen());
		Assert.True(SaveData.playedTime > 1f);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void HudHidesInMenusAndCutScenes()
	{
		PlayInLevel("thiefGuild");
		Press("Start");
		Assert.Equal(0, Drawn("lifeTex"));
		Assert.Equal(0, Drawn("moneyIcon"));
		Press("Start");
		// A cut scene hides the life icons too; back in Play they return, three for the default
		// lifeMax.
		GameManager.SetCutSceneInGameState();
		Engine.Step();
		Assert.Equal(0, Drawn("lifeTex"));
		GameManager.SetPlayInGameState();
		Engine.Step();
		Assert.Equal(3, Drawn("lifeTex"));
	}

	[Fact]
	public void NotificationsShowFourAtATimeEachForItsTimeAndHideUnderMenus()
	{
		PlayInLevel("thiefGuild");
		// Five notes are queued at once: the first four show and note4 waits; after 150 frames the
		// first ones are gone and note4 shows, and after 150 more it is gone too.
		for (int i = 0; i < 5; i++)
		{
			NotificationManager.Get().AddNotif("note" + i);
		}
		Engine.Run(2);
		Assert.Contains("note0", Screen());
		Assert.Contains("note3", Screen());
		Assert.DoesNotContain("note4", Screen());
		// Opening the in-game menu hides the notes.
		Press("Start");
		Assert.DoesNotContain("note0", Screen());
		Press("Start");
		Engine.Run(150);
		Assert.DoesNotContain("note0", Screen());
		Assert.Contains("note4", Screen());
		Engine.Run(150);
		Assert.DoesNotContain("note4", Screen());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void ZoneAndMapPointNamesShowForAWhileHintAndHelpUntilCleared()
	{
		GameObject hero = PlayInLevel("thiefGuild");
		// The test expects the name Eagle Island, which only the zone's parent name,
		// eagleIslandGenerated, carries; scaled to 50 around the camera, the zone holds the view.
		GameObject zone = new GameObject("zone");
		zone.tag = "Zone";
		zone.transform.parent = new GameObject("eagleIslandGenerated").transform;
		zone.transform.position = Camera.main.transform.position;
		zone.transform.localScale = Vector3.one * 50f;
		// A MapPoint trigger around the hero with nameKey earthIslandPost, whose shown name is
		// expected to be Earth Island Post.
		Box("mapPoint", hero.transform.position, Vector3.one * 2f, "MapPoint", true).AddComponent<MapPoint>().nameKey = "earthIslandPost";
		NotificationManager.Get().SetHint("Find the egg");
		NotificationManager.Get().SetHelp("helpSwim");
		Engine.Run(3);
		Assert.Contains("Eagle Island", Screen());
		Assert.Contains("Earth Island Post", Screen());
		// After 250 frames the zone and map point names are gone, but the hint and the help stay
		// until they are cleared.
		Engine.Run(250);
		Assert.DoesNotContain("Eagle Island", Screen());
		Assert.DoesNotContain("Earth Island Post", Screen());
		Assert.Contains("Find the egg", Screen());
		Assert.Contains("In deep water, press Fire1 to call the turtle and ride it.", Screen());
		NotificationManager.Get().ClearHint();
		NotificationManager.Get().ClearHelp();
		Engine.Step();
		Assert.DoesNotContain("Find the egg", Screen());
		Assert.DoesNotContain("In deep water, press Fire1 to call the turtle and ride it.", Screen());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void WeaponWheelShowsItsHelp()
	{
		PlayInLevel("thiefGuild");
		Press("Weapon Menu");
		Assert.Equal(GameManager.InGameState.WeaponMenu, GameManager.GetInGameState());
		Assert.Contains("Point at an item, then Fire2 (or Fire1) sets the second item, Fire3 the third", Screen());
	}
}
