/*
 * Plays cut scenes in test-built levels. Engine.SetLevel registers a builder that creates a
 * level's objects when it loads. Boot starts the game, and a story state is changed so that
 * StoryManager's level load triggers the scene. The tests then send the scene's event messages to
 * the CutSceneManager by hand, in order, and check the hero's placement and parenting, the active
 * camera, the HUD, the music and the closing dialog.
 */
using UnityEngine;
using Xunit;

public class CutSceneTests : GameTest
{
	[Fact]
	public void TheIntroRidesTheBoatUnderItsThemeThenOpensTheFirstDialog()
	{
		FloorLevel("thiefGuild");
		Engine.SetLevel("thiefGuildTutorial000", () =>
		{
			GameObject boat = new GameObject("boat");
			boat.tag = "EarthShip";
			boat.AddComponent<Animation>();
			boat.transform.position = new Vector3(10f, 0f, 20f);
		});
		Boot();
		Engine.Run(5);
		// The intro scene is expected to play on this load once tutorial0 is removed from the
		// story.
		SaveData.story.Remove("tutorial0");
		StoryManager.Get().LoadLevel("thiefGuild");
		Engine.Run(120);
		GameObject hero = GameObject.FindGameObjectWithTag("Player");
		// The spawn position is kept to check that the hero returns there when the scene ends.
		Vector3 start = hero.transform.position;
		GameObject manager = CutSceneManager.Get().gameObject;
		Assert.True(manager.animation.IsPlaying("scene000"));
		manager.SendMessage("Scene000Init");
		Engine.Run(2);
		GameObject boat = GameObject.FindGameObjectWithTag("EarthShip");
		Assert.Same(boat.transform, hero.transform.parent);
		// The boat sits at (10, 0, 20), so the hero is placed at offset (-2, 1, 7.9) on it.
		Assert.Equal(0f, Vector3.Distance(new Vector3(8f, 1f, 27.9f), hero.transform.position), 2);
		Assert.Equal("cutSceneCamera(Clone)", Utils.GetActiveCamera().name);
		Assert.True(Utils.GetActiveCamera().animation.IsPlaying("scene000_cameraFollow"));
		Assert.False(HUDManager.Get().enabled);
		Assert.Equal("introTheme", MusicManager.Get().audio.clip.name);
		Assert.False(MusicManager.Get().audio.loop);
		// Each event gets 10 frames to take effect; after the last one, the hero has left the boat
		// and plays its running clip.
		foreach (string step in new string[] { "Scene000BoatArrives", "Scene000DisplayTitle", "Scene000HideTitle", "Scene000PlayerStartsRunning" })
		{
			manager.SendMessage(step);
			Engine.Run(10);
		}
		Assert.Null(hero.transform.parent);
		Assert.True(hero.animation.IsPlaying("scene000_heroRuns"));
		manager.SendMessage("Scene000End");
		Engine.Run(50);
		// Ending restores the start position, the main camera and the HUD, and clears the music
		// clip before the first dialog shows.
		Assert.Equal(0f, Vector3.Distance(start, hero.transform.position), 2);
		Assert.Same(Camera.main.gameObject, Utils.GetActiveCamera());
		Assert.True(HUDManager.Get().enabled);
		Assert.Null(MusicManager.Get().audio.clip);
		Assert.Contains("So you made it to the guild. You want to become a thief?", Screen());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TheHeroSleepsAtHomeThenWakesToTalGivingTheLink()
	{
		Engine.SetLevel("heroHome", () =>
		{
			// The builder creates only the named objects the scene looks up: floor colliders, a
			// pontoon spawn, the bed and start frames under heroHome, and a Link-tagged box.
			Box("floor", new Vector3(0f, -0.5f, 0f), new Vector3(40f, 1f, 40f)).transform.parent = new GameObject("heroHomeColliders").transform;
			new GameObject("playerSpawn_pontoon").transform.parent = new GameObject("heroHomeGenerated").transform;
			Transform home = new GameObject("heroHome").transform;
			GameObject bed = new GameObject("frame_heroSleeps");
			bed.transform.parent = home;
			bed.transform.position = new Vector3(3f, 0.5f, 4f);
			GameObject door = new GameObject("frame_heroStart");
			door.transform.parent = home;
			door.transform.position = new Vector3(-5f, 0f, 2f);
			Box("link", Vector3.one, Vector3.one, "Link");
		});
		Boot();
		Engine.Run(5);
		// Marking the first mission as not done is what makes loading heroHome play scene005.
		SaveData.hero.missions[0].done = false;
		StoryManager.Get().LoadLevel("heroHome");
		Engine.Run(120);
		GameObject hero = GameObject.FindGameObjectWithTag("Player");
		GameObject manager = CutSceneManager.Get().gameObject;
		Assert.True(manager.animation.IsPlaying("scene005_heroSleeps"));
		manager.SendMessage("Scene005Init");
		Engine.Run(2);
		Animator animator = hero.GetComponentInChildren<Animator>();
		Assert.Equal(0f, Vector3.Distance(new Vector3(3f, 0.5f, 4f), hero.transform.position), 2);
		// Lying in bed is a 90 degree turn about x.
		Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(90f, 0f, 0f), hero.transform.rotation), 1);
		Assert.True(animator.GetBool("IsSleeping"));
		Transform head = hero.transform.Find("hero/heroArmature/root/spine1/spine2/spine3/neck/head");
		Assert.Equal("z(Clone)", head.GetChild(0).name);
		Assert.Equal("heroHome", Utils.GetActiveCamera().transform.parent.name);
		manager.SendMessage("Scene005LinkRings");
		// The rings appear at the link box's position, raised by 0.1.
		Assert.Equal(0f, Vector3.Distance(new Vector3(1f, 1.1f, 1f), GameObject.Find("dring(Clone)").transform.position), 2);
		manager.SendMessage("Scene005End");
		Engine.Run(50);
		Assert.False(animator.GetBool("IsSleeping"));
		Assert.Equal(0, head.childCount);
		// Waking removes the z clone from the head and moves the hero to frame_heroStart.
		Assert.Equal(0f, Vector3.Distance(new Vector3(-5f, 0f, 2f), hero.transform.position), 2);
		Assert.Contains("Wake up! Reno is looking for you. Here, take this link.", Screen());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TheManagerHoldsItsCutSceneUntilTheHeroIsThere()
	{
		CutSceneManager manager = CutSceneManager.Get();
		// Play is called before any Player-tagged object exists; the scene must wait and start on
		// the first frame after one appears.
		manager.Play("scene000");
		Engine.Run(3);
		Assert.False(manager.animation.isPlaying);
		new GameObject("hero").tag = "Player";
		Engine.Step();
		Assert.True(manager.animation.IsPlaying("scene000"));
		Assert.Empty(Exceptions());
	}
}
