/*
 * Checks the story side of level loading, using levels built in code through Engine.SetLevel. The
 * cases are sub-levels with their opening dialogs, a spawn point picked by a story flag, and a
 * loading zone that loads, activates, deactivates and unloads a level as its distance from the
 * hero changes. The last case is a credits sequence that ends at the title menu. Each test boots,
 * loads through StoryManager and runs enough frames for the load before asserting.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StoryTests : GameTest
{
	[Theory]
	[InlineData("tutorial1", "thiefGuildTutorial001", "tuto010", false)]
	[InlineData("tutorial3", "thiefGuildTutorial003", "tuto030", true)]
	public void LoadLevelAddsTheSubLevelOfTheStoryAndStartsItsDialogOnceOrEachTime(string flag, string subLevel, string dialog, bool again)
	{
		// Only the sub-level's builder sets this, so it proves the sub-level was loaded.
		bool built = false;
		Engine.SetLevel(subLevel, () => built = true);
		FloorLevel("thiefGuild");
		Boot();
		Engine.Run(5);
		// Clearing the flag makes the dialog due; after the second load tutorial1 must not start
		// again, while tutorial3 must.
		SaveData.story.Remove(flag);
		StoryManager.Get().LoadLevel("thiefGuild");
		Engine.Run(150);
		Assert.True(built);
		Assert.NotNull(GameObject.FindGameObjectWithTag("Player"));
		Assert.NotNull(GameObject.FindGameObjectWithTag("Sea"));
		Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
		Assert.Equal(dialog, MasterManager.GetDialogPlayer().GetDialog().GetCurrentKey());
		StoryManager.Get().LoadLevel("thiefGuild");
		Engine.Run(150);
		Assert.Equal(again, GameManager.GetInGameState() == GameManager.InGameState.Dialog);
		Assert.Empty(Exceptions());
	}

	[Theory]
	[InlineData(false, -5f)]
	[InlineData(true, 5f)]
	public void HeroHomeSpawnsTheHeroAtThePontoonUntilItIsCrossed(bool crossed, float x)
	{
		Engine.SetLevel("heroHome", () =>
		{
			// A 40 by 1 by 40 box under the level's Colliders object gives the level something
			// solid.
			new GameObject("heroHomeColliders").AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
			GameObject generated = new GameObject("heroHomeGenerated");
			foreach (string spawn in new[] { "playerSpawn_pontoon", "playerSpawn_earthIslandPost" })
			{
				GameObject point = new GameObject(spawn);
				point.transform.parent = generated.transform;
				// The pontoon point sits at x = -5 and the island post at x = 5, so the hero's x
				// shows which one was used.
				point.transform.position = new Vector3(spawn.EndsWith("pontoon") ? -5f : 5f, 1f, 0f);
			}
		});
		Boot();
		Engine.Run(5);
		// With crossedPontoon set the hero should appear at x = 5; without it, at x = -5.
		if (crossed)
		{
			SaveData.story.Add("crossedPontoon", string.Empty);
		}
		StoryManager.Get().LoadLevel("heroHome");
		Engine.Run(150);
		Assert.Equal(x, GameObject.FindGameObjectWithTag("Player").transform.position.x, 1);
	}

	[Fact]
	public void LoadingZoneLoadsActivatesDeactivatesAndUnloadsItsLevelByTheHeroDistance()
	{
		Engine.SetLevel("heroHome", () =>
		{
			new GameObject("heroHome");
			GameObject generated = new GameObject("heroHomeGenerated");
			for (int i = 0; i < 3; i++)
			{
				GameObject child = new GameObject("thing" + i);
				child.transform.parent = generated.transform;
				// The generated children start inactive so that the zone's activation can be seen.
				child.SetActive(false);
			}
		});
		// A second level that must be loaded along with heroHome and unloaded with it.
		Engine.SetLevel("heroHome1", () => new GameObject("heroHome1"));
		Vector3 hero = PlayInLevel("thiefGuild").transform.position;
		GameObject zone = new GameObject("zone");
		zone.AddComponent<LoadingZone>().levelName = "heroHome";
		// With the zone scaled to 100, the test expects this sequence: at 40 units the level is
		// loaded but its objects stay inactive, at 10 they activate, at 30 they go inactive again,
		// and at 60 all of it, heroHome1 included, is unloaded.
		zone.transform.localScale = Vector3.one * 100f;
		zone.transform.position = hero + Vector3.right * 40f;
		Engine.Run(3);
		Assert.NotNull(GameObject.Find("heroHome1"));
		Transform things = GameObject.Find("heroHomeGenerated").transform;
		Assert.DoesNotContain(things.Cast<Transform>(), t => t.gameObject.activeSelf);
		zone.transform.position = hero + Vector3.right * 10f;
		Engine.Run(3);
		Assert.All(things.Cast<Transform>(), t => Assert.True(t.gameObject.activeSelf));
		zone.transform.position = hero + Vector3.right * 30f;
		Engine.Run(2);
		Assert.DoesNotContain(things.Cast<Transform>(), t => t.gameObject.activeSelf);
		zone.transform.position = hero + Vector3.right * 60f;
		Engine.Run(2);
		Assert.Null(GameObject.Find("heroHome"));
		Assert.Null(GameObject.Find("heroHomeGenerated"));
		Assert.Null(GameObject.Find("heroHome1"));
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void CreditsScrollTheirLocalizedTitlesThenReturnToTheTitleMenu()
	{
		Engine.SetLevel("credits", () =>
		{
			CreditsManager credits = new GameObject("credits").AddComponent<CreditsManager>();
			credits.text = new TextAsset(((TextAsset)Resources.Load("Texts/credits")).text + "\n\n");
			credits.skin = (GUISkin)Resources.Load("GUISkins/basicTheme", typeof(GUISkin));
		});
		Boot();
		Engine.Run(5);
		StoryManager.Get().LoadLevel("credits");
		Engine.Run(150);
		Assert.Contains("Game design", Screen());
		Assert.Contains("The development team", Screen());
		// Another 800 frames let the scroll run out and the game return to the title menu.
		Engine.Run(800);
		Assert.Equal("titleMenu", Application.loadedLevelName);
		Assert.Equal(new[] { "New game", "Quit" }, Buttons());
		Assert.Empty(Exceptions());
	}
}
