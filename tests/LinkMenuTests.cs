/*
 * Drives the menus of the link device: the weapon wheel that assigns the secondary and tertiary
 * items, the link menu's missions and inventory pages, and the map camera. Point moves the mouse
 * away from the screen centre, Drawn counts textures by name, and GUI.Click picks buttons and
 * toggles by their text. Each test then checks SaveData fields and the in-game state.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LinkMenuTests : GameTest
{
	static int Drawn(string texture)
	{
		return GUI.lastFrame.Count(r => r.kind == "texture" && r.text == "<" + texture + ">");
	}

	// Points the mouse from the centre of the screen towards a direction (y up).
	static void Point(float x, float y)
	{
		// 100 pixels per unit, so Point(1, 1) puts the mouse 100 to the right of and 100 above the
		// centre.
		Input.mousePosition = new Vector3(UnityEngine.Screen.width / 2 + 100f * x, UnityEngine.Screen.height / 2 + 100f * y, 0f);
		Engine.Step();
	}

	[Fact]
	public void TheWeaponWheelSetsTheSecondAndThirdItems()
	{
		PlayInLevel("lvl");
		SaveData.hero.EnableItem(ItemName.Stones);
		SaveData.hero.EnableItem(ItemName.Arrow);
		SaveData.hero.EnableItem(ItemName.Bomb);
		Press("Weapon Menu");
		Assert.Equal(GameManager.InGameState.WeaponMenu, GameManager.GetInGameState());
		Assert.Equal(0f, Time.timeScale);
		// The wheel's buttons come in the order stones, arrow, bomb, and time is frozen while the
		// wheel is open.
		Assert.Equal(new[] { "<stoneIcon>", "<arrowIcon>", "<bombIcon>" }, Buttons());
		// Up and right picks the arrow; Fire2 makes it the secondary item and closes the wheel.
		Point(1f, 1f);
		Press("Fire2");
		Assert.Equal(ItemName.Arrow, SaveData.controls.secondary);
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		Assert.Equal(1, Drawn("arrowIcon"));
		Press("Weapon Menu");
		Point(1f, 0f);
		Press("Fire3");
		Assert.Equal(ItemName.Arrow, SaveData.controls.tertiary);
		Press("Weapon Menu");
		// The stick points too: right and down picks the bomb for the tertiary item and leaves the
		// secondary as it was.
		Input.SetAxis("Horizontal", 1f);
		Input.SetAxis("Vertical", -1f);
		Engine.Step();
		Input.SetAxis("Horizontal", 0f);
		Input.SetAxis("Vertical", 0f);
		Press("Fire3");
		Assert.Equal(ItemName.Bomb, SaveData.controls.tertiary);
		Assert.Equal(ItemName.Arrow, SaveData.controls.secondary);
		// Opening and closing the wheel without a pick gives play back at full speed.
		Press("Weapon Menu");
		Press("Weapon Menu");
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TheLinkMenuShowsMissionsAndInventoryOnceTheLinkIsFound()
	{
		PlayInLevel("lvl");
		// Without the linkFound story key, Inventory leaves the game in Play.
		SaveData.story.Remove("linkFound");
		Press("Inventory");
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		SaveData.story.Add("linkFound", string.Empty);
		SaveData.hero.EnableMission("thePirateWarehouse");
		SaveData.menu.linkCurrentMission = 0;
		Press("Inventory");
		Assert.Equal(GameManager.InGameState.LinkMenu, GameManager.GetInGameState());
		// The first three toggles are skipped; the rest list the missions in order.
		Assert.Equal(new[] { "The egg", "The pirate warehouse" }, GUI.lastFrame.Where(r => r.kind == "toggle").Skip(3).Select(r => r.text));
		Assert.Contains("From: Reno", Screen());
		Assert.Contains("Reward: 50", Screen());
		Assert.False(SaveData.hero.missions[1].read);
		// Clicking a mission selects it, and one frame later it is marked read.
		Assert.True(GUI.Click("The pirate warehouse"));
		Engine.Step();
		Assert.Equal(1, SaveData.menu.linkCurrentMission);
		Assert.Contains("Where: Pirate Warehouse", Screen());
		Engine.Step();
		Assert.True(SaveData.hero.missions[1].read);
		// The inventory page needs two frames before its item buttons are drawn.
		Assert.True(GUI.Click("Inventory"));
		Engine.Step();
		Engine.Step();
		Assert.Equal(new[] { "<link>", "<egg>" }, Buttons());
		Assert.True(GUI.Click("<link>"));
		Engine.Run(2);
		Assert.Contains("Link\n\nA small device from Tal. It keeps your missions, your items and your maps.", Screen());
		// Escape closes the link menu and returns to Play.
		Key(KeyCode.Escape);
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TheMapFollowsTheHeroAndShowsTheKnownPlaces()
	{
		GameObject hero = PlayInLevel("lvl");
		GameObject post = new GameObject("post");
		post.tag = "MapPoint";
		post.transform.parent = new GameObject("earthGenerated").transform;
		post.transform.position = new Vector3(4f, 0f, 4f);
		post.AddComponent<MapPoint>().nameKey = "earthIslandPost";
		hero.GetComponent<MainCharacterControl>().SetPosition(new Vector3(2f, 0f, 3f));
		Engine.Run(2);
		// The map camera sits 1000 above the hero's x and z.
		Camera map = HUDManager.Get().GetComponent<MapCamera>().GetCamera();
		Assert.True(Vector3.Distance(new Vector3(2f, 1000f, 3f), map.transform.position) < 0.01f);
		// Scrolling out stops the orthographic size at 300, and scrolling in stops it at 3.
		Input.SetAxis("Mouse ScrollWheel", -1f);
		Engine.Run(10);
		Input.SetAxis("Mouse ScrollWheel", 0f);
		Assert.Equal(300f, map.orthographicSize);
		Input.SetAxis("Mouse ScrollWheel", 1f);
		Engine.Run(10);
		Input.SetAxis("Mouse ScrollWheel", 0f);
		Assert.Equal(3f, map.orthographicSize);
		Press("Inventory");
		// Left on the stick moves to the map page, number 2.
		Input.SetAxis("Horizontal", -1f);
		Engine.Step();
		Input.SetAxis("Horizontal", 0f);
		Engine.Step();
		Assert.Equal(2, SaveData.menu.linkCurrentMenu);
		Assert.DoesNotContain("Earth Island Post", Screen());
		// Known places show only once their map's story key, here earthMap, is set.
		SaveData.story.Add("earthMap", string.Empty);
		Engine.Step();
		Assert.Contains("Earth Island Post", Screen());
		// Dragging with Fire1 held and the mouse moving right must pan the map the other way, to x
		// below 1.9.
		Input.SetButton("Fire1", true);
		Input.SetAxis("Mouse X", 1f);
		Engine.Run(5);
		Input.SetButton("Fire1", false);
		Input.SetAxis("Mouse X", 0f);
		Engine.Run(5);
		Assert.True(map.transform.position.x < 1.9f);
		Assert.Empty(Exceptions());
	}
}
