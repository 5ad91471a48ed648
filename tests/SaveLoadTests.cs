/*
 * Checks that Save and Load carry the shared SaveData and the current level through a change of
 * level. It also checks that loading a missing or unreadable slot reports failure and leaves the
 * state alone. The first test changes values after saving and then moves to another level. It then
 * expects Load to bring back both the values and the hero's position and heading.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveLoadTests : GameTest
{
	[Fact]
	public void LoadRestoresTheSavedStateAndLevelWithTheHeroWhereItWas()
	{
		FloorLevel("heroHome");
		GameObject hero = PlayInLevel("thiefGuild");
		hero.GetComponent<MainCharacterControl>().SetPosition(new Vector3(4f, 0f, -3f), Quaternion.Euler(0f, 90f, 0f));
		SaveData.hero.money = 42;
		SaveData.hero.EnableItem(ItemName.Bomb);
		SaveData.hero.EnableMission("thePirateWarehouse");
		SaveData.story.Add("crossedPontoon", string.Empty);
		SaveData.controls.secondary = ItemName.Bomb;
		SaveLoadManager.Get().Save();
		// Each change here must be undone by Load, including the link inventory entry, which this
		// test never sets and yet expects to be present after loading.
		SaveData.hero.money = 0;
		SaveData.story.Remove("crossedPontoon");
		SaveData.inventory.Remove("link");
		SaveLoadManager.Get().LoadLevel("heroHome");
		// 150 frames give the level change time to finish before the level name is read.
		Engine.Run(150);
		Assert.Equal("heroHome", Application.loadedLevelName);
		SaveLoadManager.Get().Load();
		Engine.Run(150);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		Assert.Equal(42, SaveData.hero.money);
		Assert.True(SaveData.hero.items[(int)ItemName.Bomb].enabled);
		Assert.True(SaveData.hero.IsMissionEnabled("thePirateWarehouse"));
		Assert.True(SaveData.story.ContainsKey("crossedPontoon"));
		Assert.True(SaveData.inventory.ContainsKey("link"));
		Assert.Equal(ItemName.Bomb, SaveData.controls.secondary);
		hero = GameObject.FindGameObjectWithTag("Player");
		Assert.Equal(4f, hero.transform.position.x, 1);
		Assert.Equal(-3f, hero.transform.position.z, 1);
		// A precision of 0 rounds both values to whole degrees, so a heading from 89.5 up to but
		// not including 90.5 passes.
		Assert.Equal(90f, hero.transform.eulerAngles.y, 0);
		Assert.Empty(Exceptions());
	}

	[Theory]
	[InlineData(null)]
	[InlineData("not a save")]
	public void AMissingOrBrokenSlotLeavesTheGameStateAsItIs(string slot)
	{
		// The null case writes nothing, and the other case writes text that is not a save; both
		// must fail.
		if (slot != null)
		{
			File.WriteAllText("slot0.sav", slot);
		}
		// A marker value that the failed load must leave unchanged.
		SaveData.hero.money = 7;
		Assert.False(SaveLoadManager.Get().LoadSaveDataOnly("slot0.sav"));
		Assert.Equal(7, SaveData.hero.money);
	}
}
