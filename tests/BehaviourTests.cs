/*
 * Exercises small standalone behaviours by building bare GameObjects, running the engine for a
 * fixed number of frames and then checking transforms, the log, audio and animation state. Add is
 * the shared helper that places a named object and attaches one component to it. A frame lasts
 * 0.02 s (see the engine comment below), so frame counts turn straight into seconds, and most
 * expected values rely on that. Most tests end by asserting that no exceptions were recorded.
 */
using UnityEngine;
using Xunit;

public class BehaviourTests : GameTest
{
	/// <summary>
	/// Returns the new component rather than the object, so callers can set its fields in the same
	/// expression and still reach the object through its transform.
	/// </summary>
	static T Add<T>(string name, Vector3 position) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		return go.AddComponent<T>();
	}

	[Fact]
	public void ShortLivedObjectsDieOnTimeAndKeptOnesOutliveTheLevel()
	{
		// At 0.02 s a frame, the first 45 frames are 0.9 s, still before the 1 s delay; the 10
		// frames after them reach 1.1 s, past it.
		Add<DelayedKill>("smoke", Vector3.zero).delay = 1f;
		Impact impact = Add<Impact>("impact", Vector3.zero);
		GameObject keeper = new GameObject("keeper");
		keeper.tag = "Keeper";
		keeper.AddComponent<DontDestroyOnLoad>();
		GameObject twin = new GameObject("twin");
		twin.tag = "Keeper";
		twin.AddComponent<DontDestroyOnLoad>();
		// Unity's bool conversion is false for a destroyed object, so the second Keeper must be
		// removed as soon as its DontDestroyOnLoad is added, while the first one survives.
		Assert.False(twin);
		Engine.Run(45);
		Assert.True(GameObject.Find("smoke"));
		// The impact's scale grows from 1 by 3 per second, so after 0.9 s it is 1 + 2.7 = 3.7.
		Assert.Equal(1f + 3f * 0.9f, impact.transform.localScale.x, 3);
		Engine.Run(10);
		Assert.False(GameObject.Find("smoke"));
		// By now 105 frames (2.1 s) have run, and the impact must have destroyed itself.
		Engine.Run(50);
		Assert.False(impact);
		// Loading another level and stepping once checks that the first Keeper survives the
		// change.
		Application.LoadLevel("nextLevel");
		Engine.Step();
		Assert.True(keeper);
	}

	[Fact]
	public void FollowersAndSpinnersKeepToTheirTargets()
	{
		Transform target = new GameObject("target").transform;
		target.position = new Vector3(5f, 0f, 10f);
		target.rotation = Quaternion.Euler(0f, 40f, 0f);
		Add<CopyTransform>("copy", Vector3.zero).t = target;
		// The rotation is set after the component is added, and the later assert expects it to be
		// forced back to identity.
		Transform upright = Add<IdentityRotation>("upright", Vector3.zero).transform;
		upright.rotation = target.rotation;
		Add<TrackTransform>("tracker", Vector3.zero).target = target;
		GameObject camera = new GameObject("camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(7f, 30f, -3f);
		// The sea starts at y -1, and the later assert expects it to take the camera's x and z
		// while keeping its own height.
		Add<PlaneFollow>("sea", new Vector3(0f, -1f, 0f));
		SimpleRotate spin = Add<SimpleRotate>("windmill", Vector3.zero);
		spin.speed = 45f;
		Transform tilted = Add<SimpleRotate>("tiltedMill", Vector3.zero).transform;
		tilted.rotation = Quaternion.Euler(20f, 0f, 0f);
		MagnetiteEngine engine = Add<MagnetiteEngine>("engine", Vector3.zero);
		engine.speed = 0.5f;
		// The halo becomes the engine's first child, which the last assert reads through
		// GetChild(0).
		new GameObject("magnetiteEngineHalo").transform.parent = engine.transform;
		Engine.Step();
		// Sampling after one frame makes the comparison span exactly the next 50 frames (1 s),
		// which gives 45 degrees at speed 45.
		Quaternion spun = spin.transform.rotation;
		Engine.Run(50);
		Assert.Equal(target.position, GameObject.Find("copy").transform.position);
		Assert.Equal(target.rotation, GameObject.Find("copy").transform.rotation);
		Assert.Equal(Quaternion.identity, upright.rotation);
		Transform tracker = GameObject.Find("tracker").transform;
		// After 51 frames (1.02 s), the bounds 1.02 and 3.06 match travel toward the target at
		// between 1 and 3 units a second.
		Assert.InRange(tracker.position.x, 51 * 0.02f, 51 * 0.06f);
		Assert.True(Vector3.Angle(tracker.forward, target.position - tracker.position) < 1f);
		Assert.Equal(new Vector3(7f, -1f, -3f), GameObject.Find("sea").transform.position);
		Assert.Equal(45f, Quaternion.Angle(spun, spin.transform.rotation), 1);
		Assert.Equal(Vector3.up, spin.transform.up);
		// A spinner that starts tilted must keep its 20 degree tilt about x.
		Assert.Equal(20f, tilted.eulerAngles.x, 1);
		// Half a turn a second backwards for 51 frames: 183.6 degrees.
		Assert.Equal(360f - 183.6f, engine.transform.GetChild(0).eulerAngles.y, 1);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void LevelMarkersAndHeroEventsAnswerTheHero()
	{
		// The boxes below are centred on the hero's position, so he starts inside them.
		GameObject hero = BootInLevel("island");
		Transform generated = GameObject.Find("islandGenerated").transform;
		// The test expects this launcher to enable mission index 1 and then be gone.
		Box("missionStart", hero.transform.position, Vector3.one * 4f, "Untagged", true).AddComponent<MissionLauncher>().missionKey = "thePirateWarehouse";
		GameObject post = Box("post", hero.transform.position, Vector3.one * 4f, "Untagged", true);
		post.transform.parent = generated;
		post.AddComponent<MapPoint>().nameKey = "earthIslandPost";
		GameObject chest = new GameObject("chest");
		chest.transform.parent = generated;
		chest.AddComponent<ImportantStuff>().storyStopKey = "chestOpened";
		Engine.Run(3);
		Assert.True(SaveData.hero.missions[1].enabled);
		Assert.False(GameObject.Find("missionStart"));
		Assert.Contains("Earth Island Post", Screen());
		ParticleSystem mapParticles = GameObject.Find("islandDynamic/mapPointParticles(Clone)").particleSystem;
		GameObject shine = GameObject.Find("islandDynamic/importantStuff(Clone)");
		// The map particles stay off until the islandMap story key exists; adding chestOpened, the
		// chest's stop key, must stop the shine and disable the chest's component.
		Assert.Equal(0f, mapParticles.emissionRate);
		SaveData.story.Add("islandMap", "");
		SaveData.story.Add("chestOpened", "");
		Engine.Step();
		Assert.Equal(10f, mapParticles.emissionRate);
		Assert.Equal(0f, shine.particleSystem.emissionRate);
		Assert.False(chest.GetComponent<ImportantStuff>().enabled);
		// 260 frames is 5.2 s, by which time the shine object must be destroyed.
		Engine.Run(260);
		Assert.False(shine);
		Animator animator = hero.GetComponentInChildren<Animator>();
		animator.SetBool("GetItem", true);
		// Each message must flip its animator bool; the run messages also switch the runSmoke
		// emission between 70 and 0.
		animator.gameObject.SendMessage("GetBackBo");
		Assert.False(animator.GetBool("GetItem"));
		hero.SendMessage("StartRun");
		Assert.True(animator.GetBool("IsRunning"));
		Assert.Equal(70f, hero.transform.Find("runSmoke").particleSystem.emissionRate);
		hero.SendMessage("EndRun");
		Assert.False(animator.GetBool("IsRunning"));
		Assert.Equal(0f, hero.transform.Find("runSmoke").particleSystem.emissionRate);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void SettingsGoalsSoundsAndDebugToolsDoTheirOneThing()
	{
		// GlobalSettings is expected to put this halved time scale back to 1.
		Time.timeScale = 0.5f;
		new GameObject("settings").AddComponent<GlobalSettings>();
		// Each line of this level text must appear in the log.
		Add<LevelLoader>("loader", Vector3.zero).levelText = new TextAsset("rock 1 2\npalm 3 4");
		Add<Debug2>("debug", Vector3.zero);
		Add<TestSphereCast>("sphereCast", Vector3.zero);
		// The wall gives the sphere cast something to hit while the left button is held, and the
		// test expects a log line starting with "hit at ".
		Box("wall", new Vector3(-2.3f, 1.8f, 2.7f), Vector3.one);
		Goal goal = Add<Goal>("goal", Vector3.zero);
		AudioSource source = Add<AudioSource>("step", Vector3.zero);
		source.volume = 0.8f;
		SoundVariation variation = source.gameObject.AddComponent<SoundVariation>();
		variation.playOnStart = true;
		Animator feet = Add<Animator>("hero", Vector3.one);
		feet.gameObject.AddComponent<IKCorrect>();
		Animation sway = Add<AnimationOffset>("palm", new Vector3(0f, 0f, 1f)).gameObject.AddComponent<Animation>();
		Engine.Step();
		// Reached here and again after 60 frames; the recorded time must stay at the first call.
		goal.SetReached();
		float reached = Time.time;
		// This first offset is expected to be reset to 0 within the next 60 frames, while the one
		// set near the end must stay at 0.5.
		sway["sway"].time = 0.5f;
		Input.SetMouseButton(0, true);
		Engine.Run(60);
		goal.SetReached();
		Assert.True(UnityEngine.Screen.lockCursor);
		Assert.Equal(1f, Time.timeScale);
		Assert.Contains("rock 1 2", log);
		Assert.Contains("palm 3 4", log);
		Assert.Contains("youpi", log);
		Assert.Contains(log, l => l.StartsWith("hit at "));
		Assert.Contains(GUI.lastFrame, r => r.text.StartsWith("Left click to cast the sphere"));
		Assert.True(goal.GetReachedStatus());
		Assert.Equal(reached, goal.GetReachedTime());
		// Pitch must land within 0.1 of 1, and volume at most 0.1 below the 0.8 set above.
		Assert.InRange(source.pitch, 0.9f, 1.1f);
		Assert.InRange(source.volume, 0.7f, 0.8f);
		Assert.True(source.isPlaying);
		Assert.False(feet.stabilizeFeet);
		Assert.Equal(0f, feet.GetIKPosition(AvatarIKGoal.LeftFoot).y);
		Assert.Equal(0f, sway["sway"].time);
		sway["sway"].time = 0.5f;
		Engine.Step();
		Assert.Equal(0.5f, sway["sway"].time);
		Assert.Empty(Exceptions());
	}
}
