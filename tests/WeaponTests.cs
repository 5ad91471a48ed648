/*
 * Fires projectiles and swings the staff at pirates behind a wall, and checks how each hit changes
 * a guard's state and which echoes it leaves. Shoot places a projectile prefab with a start
 * velocity, a range of 30 and an optional origin. Pirate builds the wall once per scene and spawns
 * a guard. Echoes counts the SoundEcho objects alive at that moment. Each test runs fixed frame
 * counts after acting, so its assertions depend on those counts and on the chosen positions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WeaponTests : GameTest
{
	// Shoots a projectile prefab from a point, as the hero does.
	static Projectile Shoot(string prefab, Vector3 from, Vector3 v0, GameObject origin = null)
	{
		Projectile p = Utils.Instantiate(prefab, from, Quaternion.identity).GetComponent<Projectile>();
		p.v0 = v0;
		// Every shot gets range 30 unless the caller changes it afterwards, as the range test
		// does.
		p.range = 30f;
		p.origin = origin;
		return p;
	}

	// A pirate on the far side of a wall that hides the hero.
	static Ia Pirate(Vector3 position)
	{
		// The wall is built once per scene, so later pirates share it.
		if (GameObject.Find("wall") == null)
		{
			// At z = 1, 40 wide and 3 high, the wall divides the space near the origin from guards
			// placed at z > 1; shots start at z = 2, already past it.
			Box("wall", new Vector3(0f, 1.5f, 1f), new Vector3(40f, 3f, 0.2f));
		}
		return Utils.Instantiate("Prefabs/Characters/Pirate/pirate", position, Quaternion.identity).GetComponent<Ia>();
	}

	static int Echoes()
	{
		return Object.FindObjectsOfType<SoundEcho>().Length;
	}

	[Fact]
	public void ArrowsFellGuardsAndStonesStunThem()
	{
		PlayInLevel("lvl");
		Ia target = Pirate(new Vector3(0f, 0f, 10f));
		Ia other = Pirate(new Vector3(10f, 0f, 10f));
		Engine.Step();
		// Flies straight at the target, 8 units ahead along z.
		Projectile stone = Shoot("Prefabs/Items/stoneRoot", new Vector3(0f, 1f, 2f), Vector3.forward * 20f);
		Engine.Run(25);
		Assert.Equal(Ia.State.Stunned, target.GetState());
		// The stone's mesh is hidden on impact but the object lives on: the other guard, 10 units
		// to the side, only turns to Wonder later, and the stone is gone after 80 frames in all.
		Assert.False(stone.GetComponentInChildren<MeshRenderer>().enabled);
		Engine.Run(25);
		Assert.Equal(Ia.State.Wonder, other.GetState());
		Engine.Run(30);
		Assert.False(stone);
		// An arrow whose origin is the target itself must not put it to sleep; the next arrow,
		// with no origin, does.
		Shoot("Prefabs/Items/arrowRoot", new Vector3(0f, 1f, 2f), Vector3.forward * 30f, target.gameObject);
		Engine.Run(30);
		Assert.NotEqual(Ia.State.Sleep, target.GetState());
		Shoot("Prefabs/Items/arrowRoot", new Vector3(0f, 1f, 2f), Vector3.forward * 30f);
		Engine.Run(30);
		Assert.Equal(Ia.State.Sleep, target.GetState());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void BombsHurtEveryoneAround()
	{
		GameObject hero = PlayInLevel("lvl");
		Ia near = Pirate(new Vector3(2f, 0f, 6f));
		Ia far = Pirate(new Vector3(-8f, 0f, 6f));
		Engine.Step();
		// Dropped straight down at z = 4, about 2.8 units from the near guard and 8.2 from the far
		// one. It must knock the near guard to sleep and push it towards +x, and leave the hero
		// with 2 life.
		Shoot("Prefabs/Items/bombRoot", new Vector3(0f, 0.5f, 4f), Vector3.down * 15f);
		Engine.Run(5);
		Assert.Equal(Ia.State.Sleep, near.GetState());
		Assert.True(near.GetComponent<Rigidbody>().velocity.x > 0f);
		Assert.Equal(Ia.State.Normal, far.GetState());
		Assert.Equal(2f, SaveData.hero.life);
		Engine.Run(25);
		// The far guard, untouched by the blast, only reacts a while later.
		Assert.Equal(Ia.State.Wonder, far.GetState());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void SplashesInWaterOpensSwitchesAndFallsPastItsRange()
	{
		PlayInLevel("lvl");
		// Tagged Switch, with a button box at z = 5 in the straight path of the stone.
		Switch sw = new GameObject("switch").AddComponent<Switch>();
		sw.tag = "Switch";
		Box("button", new Vector3(0f, 1f, 5f), Vector3.one).transform.parent = sw.transform;
		Shoot("Prefabs/Items/stoneRoot", new Vector3(0f, 1f, 2f), Vector3.forward * 20f);
		Engine.Run(10);
		Assert.True(sw.IsOpened());
		// Dropped at x = 25, past the wall's end at 20, and it must leave exactly one ripple and
		// one splash.
		Shoot("Prefabs/Items/stoneRoot", new Vector3(25f, 3f, 0f), Vector3.down * 20f);
		Engine.Run(10);
		Assert.Single(Object.FindObjectsOfType<RippleControl>());
		Assert.Single(Object.FindObjectsOfType<SplashControl>());
		// Starts at y = 30 flying along z with its range cut to 15: after 25 frames it must still
		// hold its height, and after 50 it must have begun to fall.
		Projectile arrow = Shoot("Prefabs/Items/arrowRoot", new Vector3(-15f, 30f, 0f), Vector3.forward * 30f);
		arrow.range = 15f;
		Engine.Run(25);
		Assert.Equal(30f, arrow.transform.position.y, 3);
		Engine.Run(25);
		Assert.True(arrow.transform.position.y < 29.9f);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TheOlderArrowFellsOrStunsGuardsByItsMesh()
	{
		PlayInLevel("lvl");
		Ia target = Pirate(new Vector3(0f, 0f, 10f));
		Ia other = Pirate(new Vector3(6f, 0f, 10f));
		Engine.Step();
		foreach (string mesh in new[] { "slingStone", "arrow" })
		{
			// Arrow is given only a named mesh child; the mesh named arrow must fell the target
			// and slingStone must stun it, with the stone shot first.
			Arrow arrow = new GameObject("shot").AddComponent<Arrow>();
			new GameObject(mesh).AddComponent<MeshRenderer>().transform.parent = arrow.transform;
			arrow.transform.position = new Vector3(0f, 1f, 2f);
			arrow.v0 = Vector3.forward * 30f;
			arrow.range = 30f;
			Engine.Run(20);
			Assert.Equal(mesh == "arrow" ? Ia.State.Sleep : Ia.State.Stunned, target.GetState());
		}
		Assert.Equal(Ia.State.Wonder, other.GetState());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TheStaffHitsOncePerSwingWhileTheSwingCurveIsUp()
	{
		GameObject hero = PlayInLevel("lvl");
		Ia ia = Pirate(new Vector3(0f, 0f, 8f));
		Animator animator = hero.GetComponentInChildren<Animator>();
		SaveData.hero.EnableItem(ItemName.Bo);
		Engine.Step();
		// Puts the guard z units in front of the hero, stops it, and runs 2 frames so the staff
		// can hit it or not.
		System.Action<float> place = z =>
		{
			ia.transform.position = hero.transform.position + Vector3.forward * z;
			ia.rigidbody.velocity = Vector3.zero;
			Engine.Run(2);
		};
		// At 0.7 units the guard is in reach, but with AttackHitR not yet raised the swing must
		// make no echo.
		place(0.7f);
		Press("Fire1");
		Assert.Equal(MainCharacterControl.State.Slash, hero.GetComponent<MainCharacterControl>().GetState());
		Assert.Equal(0, Echoes());
		place(8f);
		// The curve goes up while the guard is away, and bringing the guard back then gives
		// exactly one hit echo.
		animator.SetFloat("AttackHitR", 1f);
		place(0.7f);
		Assert.Equal(1, Echoes());
		// By now that echo has expired, and the curve is still up, yet the swing has already hit
		// once, so a second approach must add no echo.
		Engine.Run(15);
		place(8f);
		place(0.7f);
		Assert.Equal(0, Echoes());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void AnEchoWakesOrLullsCalmGuardsOnly()
	{
		PlayInLevel("lvl");
		Ia calm = Pirate(new Vector3(-3f, 0f, 8f));
		Ia alerted = Pirate(new Vector3(3f, 0f, 8f));
		Engine.Step();
		// The guard in the Track state must ignore the sleep echo, while the calm one falls
		// asleep.
		alerted.SetTrackState();
		SoundEcho echo = Utils.Instantiate("Prefabs/Utils/SoundEcho", new Vector3(0f, 1f, 8f), Quaternion.identity).GetComponent<SoundEcho>();
		// Radius 5 at (0, 1, 8) covers both guards, each about 3.2 units from the centre.
		echo.radius = 5f;
		echo.type = "sleep";
		Engine.Run(10);
		Assert.Equal(Ia.State.Sleep, calm.GetState());
		Assert.Equal(Ia.State.Track, alerted.GetState());
		// The echo's scale must reach its radius, and the echo must be destroyed two frames later.
		Assert.Equal(5f, echo.transform.localScale.x, 0);
		Engine.Run(2);
		Assert.False(echo);
		Assert.Empty(Exceptions());
	}
}
