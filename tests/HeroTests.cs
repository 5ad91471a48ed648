/*
 * Drives the hero's MainCharacterControl through simulated axes and buttons in the floor level. It
 * checks the hero's state, controller height, position and SaveData while he runs, crouches,
 * jumps, climbs, slides, drowns and swims. It also covers staff combos and charged blows, aiming
 * the second and third items, and taking damage up to death. Hero boots the level and keeps the
 * control for GetState and SetPosition. Animator floats such as AttackNext and AttackEnd are set
 * by hand to step through attack clips frame by frame.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HeroTests : GameTest
{
	/// <summary>
	/// Filled by Hero, so each test calls Hero before it uses the control.
	/// </summary>
	MainCharacterControl control;

	GameObject Hero()
	{
		GameObject hero = PlayInLevel("lvl");
		control = hero.GetComponent<MainCharacterControl>();
		return hero;
	}

	[Fact]
	public void RunsCrouchesAndJumps()
	{
		GameObject hero = Hero();
		// Full forward for 50 frames must carry him 5 units, about 0.1 a frame; holding Block then
		// crouches him to height 0.8, and the next 50 frames add only 2 units.
		Input.SetAxis("Vertical", 1f);
		Engine.Run(50);
		Assert.Equal(5f, hero.transform.position.z, 0);
		Input.SetButton("Block", true);
		Engine.Run(50);
		Assert.Equal(0.8f, hero.GetComponent<CharacterController>().height, 2);
		Assert.Equal(7f, hero.transform.position.z, 0);
		Input.SetButton("Block", false);
		Input.SetAxis("Vertical", 0f);
		Engine.Step();
		// The jump comes right after Block is released; he must rise above 0.5 within 20 frames
		// and, 40 frames later, be back at Run with height 1.6 on the floor.
		Press("Jump");
		Assert.Equal(MainCharacterControl.State.Jump, control.GetState());
		Engine.Run(20);
		Assert.True(hero.transform.position.y > 0.5f);
		Engine.Run(40);
		Assert.Equal(MainCharacterControl.State.Run, control.GetState());
		Assert.Equal(1.6f, hero.GetComponent<CharacterController>().height, 2);
		Assert.Equal(0f, hero.transform.position.y, 1);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void ClimbsAWallUntilItsForceRunsOut()
	{
		GameObject hero = Hero();
		// Tagged Climbable, the wall has its near face at z = 1, one unit in front of the hero.
		Box("wall", new Vector3(0f, 4f, 1.5f), new Vector3(8f, 8f, 1f), "Climbable");
		// The climb force of 2.5 must drain to exactly 0 while he hangs, drop him back to Run on
		// the floor, and then refill above 1 within 100 frames.
		SaveData.hero.climbForce = 2.5f;
		Input.SetAxis("Vertical", 1f);
		// Holding Jump while walking into the wall for 30 frames starts the climb.
		Input.SetButton("Jump", true);
		Engine.Run(30);
		Input.SetButton("Jump", false);
		Assert.Equal(MainCharacterControl.State.Climb, control.GetState());
		Engine.Run(50);
		Assert.True(hero.transform.position.y > 2.5f);
		Input.SetAxis("Vertical", 0f);
		Engine.Run(200);
		Assert.Equal(0f, SaveData.hero.climbForce);
		Assert.Equal(MainCharacterControl.State.Run, control.GetState());
		Assert.Equal(0f, hero.transform.position.y, 1);
		Engine.Run(100);
		Assert.True(SaveData.hero.climbForce > 1f);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void SlidesDownASteepSlope()
	{
		GameObject hero = Hero();
		// The slab is tilted 70 degrees about x; dropped onto it from y = 8, he must be in Slide
		// on some frame and end at Run on the floor.
		GameObject slope = Box("slope", new Vector3(0f, 3f, 5f), new Vector3(4f, 0.5f, 8f));
		slope.transform.rotation = Quaternion.Euler(-70f, 0f, 0f);
		control.SetPosition(new Vector3(0f, 8f, 5f));
		bool slid = false;
		for (int i = 0; i < 150; i++)
		{
			Engine.Step();
			slid |= control.GetState() == MainCharacterControl.State.Slide;
		}
		Assert.True(slid);
		Assert.Equal(0f, hero.transform.position.y, 1);
		Assert.Equal(MainCharacterControl.State.Run, control.GetState());
		// Flat ground that the contact's short cast skips (layer 2, ignore raycast) is still ground.
		Box("raft", new Vector3(0f, 1f, -5f), new Vector3(4f, 0.2f, 4f)).layer = 2;
		control.SetPosition(new Vector3(0f, 2f, -5f));
		Engine.Run(60);
		// The raft's top is at 1.1, its centre of 1 plus half of its 0.2 height, which is where he
		// must stand.
		Assert.Equal(1.1f, hero.transform.position.y, 1);
		Assert.Equal(MainCharacterControl.State.Run, control.GetState());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void DrownsUnlessHeCanSwim()
	{
		GameObject hero = Hero();
		// Walking right for 300 frames takes him past the floor's edge at x = 20, where he drowns;
		// 100 frames later he must be back at Run on the floor between x 15 and 20.
		Input.SetAxis("Horizontal", 1f);
		Engine.Run(300);
		Assert.Equal(MainCharacterControl.State.Drown, control.GetState());
		Input.SetAxis("Horizontal", 0f);
		Engine.Run(100);
		Assert.Equal(MainCharacterControl.State.Run, control.GetState());
		Assert.InRange(hero.transform.position.x, 15f, 20f);
		Assert.Equal(0f, hero.transform.position.y, 1);
		// With swimming enabled and the climb force emptied, he must float at y = -1.2 and his
		// climb force must refill above 1 while he swims.
		SaveData.hero.swimEnabled = true;
		SaveData.hero.climbForce = 0f;
		control.SetPosition(new Vector3(30f, -2f, 0f));
		Engine.Run(150);
		Assert.Equal(MainCharacterControl.State.Swim, control.GetState());
		Assert.Equal(-1.2f, hero.transform.position.y, 1);
		Assert.True(SaveData.hero.climbForce > 1f);
		Input.SetAxis("Vertical", 1f);
		Engine.Run(50);
		// Swimming forward for 50 frames covers about 3 units, against 5 on land, and the ripples
		// emission must rise above 4.
		Assert.Equal(3f, hero.transform.position.z, 0);
		Assert.True(GameObject.Find("ripples(Clone)").particleSystem.emissionRate > 4f);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void StrikesWithTheStaffInCombosAndCharged()
	{
		GameObject hero = Hero();
		Animator animator = hero.GetComponentInChildren<Animator>();
		Weapon bo = hero.GetComponentsInChildren<Weapon>().First(w => w.name.StartsWith("boRoot"));
		SaveData.hero.EnableItem(ItemName.Bo);
		Press("Fire1");
		Assert.Equal(MainCharacterControl.State.Slash, control.GetState());
		Assert.Equal(1, animator.GetInteger("AttackNumber"));
		Assert.True(bo.selected);
		// AttackNext at 1 lets the second press queue attack 2; after AttackEnd ends the first
		// swing, AttackNumber must read 2.
		animator.SetFloat("AttackNext", 1f);
		Press("Fire1");
		animator.SetFloat("AttackEnd", 1f);
		Engine.Step();
		animator.SetFloat("AttackEnd", 0f);
		animator.SetFloat("AttackNext", 0f);
		Engine.Step();
		Assert.Equal(2, animator.GetInteger("AttackNumber"));
		animator.SetFloat("AttackEnd", 1f);
		Engine.Run(2);
		animator.SetFloat("AttackEnd", 0f);
		Assert.Equal(MainCharacterControl.State.Run, control.GetState());
		// Holding Fire1 for 60 frames charges the blow, shown as AttackNumber 99; releasing it
		// gives 100, with staff damage 5.
		Input.SetButton("Fire1", true);
		Engine.Run(60);
		Assert.Equal(99, animator.GetInteger("AttackNumber"));
		Input.SetButton("Fire1", false);
		Engine.Run(2);
		Assert.Equal(100, animator.GetInteger("AttackNumber"));
		Assert.Equal(5f, bo.damage);
		// Deactivating the staff must remove its Trail object, and reactivating it must bring one
		// back.
		bo.gameObject.SetActive(false);
		Engine.Step();
		Assert.Null(GameObject.Find("Trail"));
		bo.gameObject.SetActive(true);
		Engine.Step();
		Assert.NotNull(GameObject.Find("Trail"));
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void AimsAndShootsTheSecondAndThirdItems()
	{
		GameObject hero = Hero();
		Animator animator = hero.GetComponentInChildren<Animator>();
		SaveData.hero.EnableItem(ItemName.Arrow);
		SaveData.hero.EnableItem(ItemName.Stones);
		// Fire2 aims the secondary item and Fire3 the tertiary; IsAimingNb holds the aimed item's
		// number, and 0 when nothing is aimed.
		SaveData.controls.secondary = ItemName.Arrow;
		SaveData.controls.tertiary = ItemName.Stones;
		Input.SetButton("Fire2", true);
		Engine.Run(30);
		Assert.Equal((int)ItemName.Arrow, animator.GetInteger("IsAimingNb"));
		Press("Fire1");
		// Single requires exactly one projectile; it starts at speed 30 and leaves 9 arrows.
		Projectile arrow = Object.FindObjectsOfType<Projectile>().Single();
		Assert.Equal(Projectile.ProjectileType.Arrow, arrow.type);
		Assert.Equal(hero, arrow.origin);
		Assert.Equal(30f, arrow.v0.magnitude, 1);
		Assert.Equal(9, SaveData.hero.items[(int)ItemName.Arrow].ammo);
		// With no arrows left, the next Fire1 must add nothing, so the scene ends with one arrow
		// and one stone.
		SaveData.hero.items[(int)ItemName.Arrow].ammo = 0;
		Engine.Run(30);
		Press("Fire1");
		Input.SetButton("Fire2", false);
		Engine.Step();
		Assert.Equal(0, animator.GetInteger("IsAimingNb"));
		Input.SetButton("Fire3", true);
		Engine.Run(30);
		Press("Fire1");
		Input.SetButton("Fire3", false);
		Assert.Equal(new[] { Projectile.ProjectileType.Stone, Projectile.ProjectileType.Arrow }, Object.FindObjectsOfType<Projectile>().Select(p => p.type).OrderBy(t => t));
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TakesDamageBlocksAndDies()
	{
		GameObject hero = Hero();
		// Two blows of 1 from full life of 3 leave 2, so the second blow in the same frame is not
		// counted.
		control.Damage(1f, Vector3.back * 3f, 7, "fistRoot");
		control.Damage(1f, Vector3.back * 3f, 7, "fistRoot");
		Assert.Equal(2f, SaveData.hero.life);
		Assert.Equal(MainCharacterControl.State.Stunned, control.GetState());
		Engine.Run(30);
		Assert.Equal(MainCharacterControl.State.Run, control.GetState());
		// The knockback along -z must push him behind z = -0.5.
		Assert.True(hero.transform.position.z < -0.5f);
		// Holding Block wards off the next blow, so life stays at 2.
		Input.SetButton("Block", true);
		control.Damage(1f, Vector3.back, 8, "fistRoot");
		Assert.Equal(2f, SaveData.hero.life);
		Input.SetButton("Block", false);
		Engine.Run(30);
		// A blow of 2 empties his life; he must fall asleep, time must slow below 1, and the title
		// menu must be loaded within 200 frames.
		control.Damage(2f, Vector3.back, 9, "fistRoot");
		Assert.Equal(0f, SaveData.hero.life);
		Engine.Run(10);
		Assert.True(hero.GetComponentInChildren<Animator>().GetBool("IsSleeping"));
		Assert.True(Time.timeScale < 1f);
		Engine.Run(200);
		Assert.Equal("titleMenu", Application.loadedLevelName);
		Assert.Empty(Exceptions());
	}
}
