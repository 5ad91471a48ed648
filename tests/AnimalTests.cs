/*
 * Runs animal and ride behaviours inside a level through the simulated engine and checks their
 * visible results. The cases are a sheep that flees the hero, an eagle that turns and strikes, an
 * ill animal cured by a thrown fruit, the turtle ride, and a boat steered by the camera. Each test
 * builds its creature from bare GameObjects and components, then sets input and steps frames with
 * Engine.Run or Engine.Step. It then asserts on animation clips, audio, positions, hero state,
 * emission rates and rewards, and finally that Exceptions() is empty.
 */
using System.Linq;
using Pathfinding;
using UnityEngine;
using Xunit;

public class AnimalTests : GameTest
{
	[Fact]
	public void ASheepRunsOffWhenTheHeroComesNear()
	{
		GameObject hero = PlayInLevel("lvl");
		// The sheep stands at the origin, so at 15 m away the hero is far enough that, after 100
		// frames, the sheep is expected to still be eating and to have stayed at z 0.
		hero.GetComponent<MainCharacterControl>().SetPosition(new Vector3(0f, 0f, 15f));
		GameObject sheep = new GameObject("sheep");
		sheep.transform.position = new Vector3(0f, 0.5f, 0f);
		sheep.AddComponent<Rigidbody>();
		sheep.AddComponent<SphereCollider>().radius = 0.5f;
		sheep.AddComponent<Seeker>();
		// The Animation sits on a child that is also named sheep, below the object carrying the
		// Sheep script.
		Animation anim = new GameObject("sheep").AddComponent<Animation>();
		anim.transform.parent = sheep.transform;
		sheep.AddComponent<Sheep>();
		Engine.Run(100);
		Assert.True(anim.IsPlaying("sheep_001_eat_1_30"));
		Assert.Equal(0f, sheep.transform.position.z, 1);
		hero.GetComponent<MainCharacterControl>().SetPosition(new Vector3(0f, 0f, 5f));
		bool ran = false;
		// Steps one frame at a time and ORs the result, so the run clip counts if it played on any
		// of the 100 frames, even if it has ended by the last one.
		for (int i = 0; i < 100; i++)
		{
			Engine.Step();
			ran |= anim.IsPlaying("sheep_002_runJump_1_20");
		}
		Assert.True(ran);
		// Measures only the distance in the horizontal plane; the next check keeps the height at
		// 0.5, the sphere's radius.
		Assert.True(new Vector2(sheep.transform.position.x, sheep.transform.position.z).magnitude > 1f);
		Assert.Equal(0.5f, sheep.transform.position.y, 1);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void ASittingEagleStaresThenStrikesTheHero()
	{
		GameObject hero = PlayInLevel("lvl");
		GameObject eagle = new GameObject("eagle");
		eagle.transform.position = new Vector3(0f, 0f, 8f);
		eagle.AddComponent<AudioSource>();
		eagle.AddComponent<SoundVariation>();
		AudioSource cry = new GameObject("attackSound").AddComponent<AudioSource>();
		cry.transform.parent = eagle.transform;
		Animation anim = new GameObject("eagle").AddComponent<Animation>();
		anim.transform.parent = eagle.transform;
		anim.clip = new AnimationClip();
		SittingEagleControl control = eagle.AddComponent<SittingEagleControl>();
		control.impact = (GameObject)Resources.Load("Prefabs/Effects/Particles/eagleImpact");
		Engine.Run(60);
		Assert.False(eagle.audio.isPlaying);
		Assert.True(anim.IsPlaying("eagle_001_restIdle_1_75"));
		// The eagle sits at z 8, so a hero at z 3 is 5 m behind it along -z; a dot product above
		// 0.99 with Vector3.back means the eagle has turned to face the hero.
		hero.GetComponent<MainCharacterControl>().SetPosition(new Vector3(0f, 0f, 3f));
		Engine.Run(20);
		Assert.True(eagle.audio.isPlaying);
		Assert.True(Vector3.Dot(eagle.transform.forward, Vector3.back) > 0.99f);
		Assert.False(cry.isPlaying);
		// Walking forward then brings on the strike: the child attackSound plays and the hero is
		// put into State.Eject.
		Input.SetAxis("Vertical", 1f);
		Engine.Run(40);
		Assert.True(cry.isPlaying);
		Assert.Equal(MainCharacterControl.State.Eject, hero.GetComponent<MainCharacterControl>().GetState());
		Assert.Empty(Exceptions());
	}

	// An animal 6 m ahead of the hero, ill or not.
	static IllAnimal Goat(bool ill)
	{
		// Tagged Animal, with a SkinnedMeshRenderer child whose material holds the _TattooPower
		// value that the cure test reads.
		GameObject goat = Box("goat", new Vector3(0f, 1f, 6f), Vector3.one, "Animal");
		new GameObject("skin").AddComponent<SkinnedMeshRenderer>().transform.parent = goat.transform;
		IllAnimal animal = goat.AddComponent<IllAnimal>();
		animal.isIll = ill;
		return animal;
	}

	static void ThrowFruit()
	{
		// Launched from z 2 along +z at speed 15 with range 15, aimed at the goat standing 6 m
		// ahead of the hero.
		Projectile fruit = Utils.Instantiate("Prefabs/Items/regenFruitRoot", new Vector3(0f, 1f, 2f), Quaternion.identity).GetComponent<Projectile>();
		fruit.v0 = Vector3.forward * 15f;
		fruit.range = 15f;
		Engine.Run(20);
	}

	[Fact]
	public void AFruitCuresAnIllAnimalForItsReward()
	{
		PlayInLevel("lvl");
		IllAnimal ill = Goat(true);
		Engine.Run(100);
		Material skin = ill.GetComponentInChildren<SkinnedMeshRenderer>().material;
		Assert.True(skin.GetFloat("_TattooPower") > 0.8f);
		ThrowFruit();
		Assert.False(ill.isIll);
		// The cure pays 10 money, spawns eight DarkTrail objects and shows its message on screen.
		Assert.Equal(10, SaveData.hero.money);
		Assert.Equal(8, Object.FindObjectsOfType<DarkTrail>().Length);
		Assert.Contains("Money +10", Screen());
		Engine.Run(150);
		Assert.True(skin.GetFloat("_TattooPower") < 0.1f);
		// Disabling the goat, setting isIll back to true and enabling it again must leave it
		// cured.
		ill.gameObject.SetActive(false);
		ill.isIll = true;
		ill.gameObject.SetActive(true);
		Assert.False(ill.isIll);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TheTurtleSpeedsUpBreaksCratesAndStopsAtRocks()
	{
		GameObject hero = PlayInLevel("lvl");
		MainCharacterControl control = hero.GetComponent<MainCharacterControl>();
		SaveData.hero.swimEnabled = true;
		// The hero starts at y -2 with swimming enabled. The crate lies 10 m ahead at z -20, and
		// the rock's centre lies 50 m ahead at z 20.
		control.SetPosition(new Vector3(30f, -2f, -30f));
		Box("crate", new Vector3(30f, 0f, -20f), Vector3.one, "MovingPlatform");
		Box("rock", new Vector3(30f, 0f, 20f), new Vector3(4f, 4f, 4f));
		Engine.Run(20);
		Press("Fire1");
		Assert.Equal(MainCharacterControl.State.Turtle, control.GetState());
		Input.SetAxis("Vertical", 1f);
		Input.SetButton("Jump", true);
		Engine.Run(60);
		Assert.True(Camera.main.fieldOfView > 75f);
		Assert.Null(GameObject.Find("crate"));
		Assert.NotNull(GameObject.Find("magnetiteRoot(Clone)"));
		Engine.Run(100);
		// The rock is 4 m deep and centred at z 20, so its near face is at z 18; the 15 to 18.5
		// range checks that the ride stopped at that face.
		Assert.InRange(hero.transform.position.z, 15f, 18.5f);
		Assert.Contains(Object.FindObjectsOfType<SoundEcho>(), e => e.radius == 50f);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TheBoatSailsWhereTheCameraLooks()
	{
		PlayInLevel("lvl");
		GameObject boat = new GameObject("boat");
		ParticleSystem wake = new GameObject("wakeParticles").AddComponent<ParticleSystem>();
		wake.transform.parent = boat.transform;
		ParticleSystem foam = new GameObject("foam").AddComponent<ParticleSystem>();
		foam.transform.parent = boat.transform;
		boat.AddComponent<BoatControl>();
		Input.SetAxis("Vertical", 1f);
		Engine.Run(100);
		// Drops the camera's pitch and compares only horizontal headings.
		Vector3 ahead = Camera.main.transform.forward;
		Assert.True(Vector3.Dot(boat.transform.forward, new Vector3(ahead.x, 0f, ahead.z).normalized) > 0.99f);
		Assert.Equal(12f, wake.emissionRate);
		Assert.Equal(360f, foam.emissionRate, 0);
		Vector3 at = boat.transform.position;
		Engine.Step();
		// With forward input still held, one step moves the boat 0.3, to two decimals.
		Assert.Equal(0.3f, Vector3.Distance(at, boat.transform.position), 2);
		Input.SetAxis("Vertical", 0f);
		Engine.Run(50);
		// Once input is released, foam emission falls from 360 but is still between 60 and 200
		// after 50 frames.
		Assert.True(foam.emissionRate < 200f && foam.emissionRate > 60f);
		Assert.Empty(Exceptions());
	}
}
