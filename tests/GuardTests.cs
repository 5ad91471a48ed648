/*
 * Puts pirate guards into the floor level and checks the states their Ia component reports: seeing
 * and shooting the hero, patrolling a path, melee and blocking, stun and sleep, reacting to a
 * sound echo or a knocked-out comrade, and floating in the sea. Each test places pirates with
 * Pirate and advances the engine by fixed frame counts. Where a clip would normally raise an
 * animator float, the test sets it by hand. It then asserts on state, position, hero life and
 * ammo. Every test ends by checking that no exception or error line reached the log.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GuardTests : GameTest
{
	/// <summary>
	/// Set by each test from PlayInLevel; SeesTracksAndShootsTheHero measures the guard's distance
	/// to it.
	/// </summary>
	GameObject hero;

	// A pirate as a level holds it; its weapon is drawn as soon as the animation asks.
	Ia Pirate(Vector3 position, float yaw, GameObject path = null)
	{
		// The prefab is placed with the given yaw about y, and path is assigned even when it is
		// null.
		GameObject pirate = Utils.Instantiate("Prefabs/Characters/Pirate/pirate", position, Quaternion.Euler(0f, yaw, 0f));
		pirate.GetComponent<Ia>().path = path;
		pirate.GetComponentInChildren<Animator>().SetFloat("GetWeapon", 1f);
		return pirate.GetComponent<Ia>();
	}

	[Fact]
	public void SeesTracksAndShootsTheHero()
	{
		hero = PlayInLevel("lvl");
		// Eight units ahead on z and turned 180 degrees, the pirate faces the hero's spawn at the
		// origin.
		Ia ia = Pirate(new Vector3(0f, 0f, 8f), 180f);
		Animator animator = ia.GetComponentInChildren<Animator>();
		Engine.Run(10);
		// Ten frames are enough to be seen while the state is still Normal; the switch to Shoot is
		// expected only after 40 more.
		Assert.True(ia.Seen());
		Assert.Equal(Ia.State.Normal, ia.GetState());
		Engine.Run(40);
		Assert.Equal(Ia.State.Shoot, ia.GetState());
		// i % 2 gives 0, 1, 0, 1, so the hit value rises twice, ten frames apart; the asserts then
		// expect hero life 1 and ammo 8.
		for (int i = 0; i < 4; i++)
		{
			animator.SetFloat("AttackHitR", i % 2);
			Engine.Run(10);
		}
		Engine.Run(20);
		Assert.Equal(1f, SaveData.hero.life);
		Assert.Equal(8, ia.ammo);
		// With no ammo left, the guard is expected to be alerted within 150 frames and to have
		// closed to under 2 units of the hero.
		ia.ammo = 0;
		Engine.Run(150);
		Assert.True(ia.IsAlerted());
		Assert.True(Vector3.Distance(ia.transform.position, hero.transform.position) < 2f);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void PatrolsItsPathOutOfSight()
	{
		hero = PlayInLevel("lvl");
		// The wall at z = 4 stands between the hero near the origin and the path at z = 12, so the
		// asserts expect the guard never to see him.
		Box("wall", new Vector3(0f, 2f, 4f), new Vector3(30f, 4f, 1f));
		GameObject path = new GameObject("path");
		path.tag = "Path";
		path.transform.position = new Vector3(0f, 0f, 12f);
		GameObject end = new GameObject("end");
		end.transform.position = new Vector3(3f, 0f, 12f);
		end.transform.parent = path.transform;
		// The guard starts at x = -5, off the path; the path's one child marks its end at x = 3.
		Ia ia = Pirate(new Vector3(-5f, 0f, 12f), 0f, path);
		// After only two frames the asserts expect the guard at the path's start, x 0 and z 12.
		Engine.Run(2);
		Assert.Equal(12f, ia.transform.position.z, 1);
		Assert.Equal(0f, ia.transform.position.x, 1);
		float far = 0f;
		// Records the farthest x over 200 frames, then the nearest over the next 150: walking to
		// the end at 3 and back must pass beyond 2.5 and then below 0.5.
		for (int i = 0; i < 200; i++)
		{
			Engine.Step();
			far = Mathf.Max(far, ia.transform.position.x);
		}
		float back = far;
		for (int i = 0; i < 150; i++)
		{
			Engine.Step();
			back = Mathf.Min(back, ia.transform.position.x);
		}
		Assert.True(far > 2.5f);
		Assert.True(back < 0.5f);
		Assert.Equal(Ia.State.Normal, ia.GetState());
		Assert.False(ia.Seen());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void FightsBlocksAndFallsAsleepWhenBeaten()
	{
		hero = PlayInLevel("lvl");
		// At 1.2 units in front of the hero and facing him, the pirate is close enough that the
		// loop expects attacks.
		Ia ia = Pirate(new Vector3(0f, 0f, 1.2f), 180f);
		Animator animator = ia.GetComponentInChildren<Animator>();
		Engine.Step();
		bool attacked = false;
		// Runs for at most 1000 frames, until the guard has attacked at least once and then turned
		// to Block; AttackEnd is 1 only while it attacks, so each attack can finish.
		for (int i = 0; i < 1000 && !(attacked && ia.GetState() == Ia.State.Block); i++)
		{
			attacked |= ia.GetState() == Ia.State.Attack;
			animator.SetFloat("AttackEnd", ia.GetState() == Ia.State.Attack ? 1f : 0f);
			Engine.Step();
		}
		Assert.True(attacked);
		Assert.Equal(Ia.State.Block, ia.GetState());
		// The first 5-damage blow on the blocking guard gives Stunned within the call, before any
		// frame runs, while the animator's IsStunned is still false.
		ia.SetDamage(5f, Vector3.forward);
		Assert.Equal(Ia.State.Stunned, ia.GetState());
		Assert.False(animator.GetBool("IsStunned"));
		Engine.Run(60);
		Assert.True(ia.IsAlerted() && ia.GetState() != Ia.State.Stunned);
		// A second blow, once the guard is alert again, puts it to Sleep with its capsule at
		// height 0.6, and it still sleeps 50 frames later.
		ia.SetDamage(5f, Vector3.forward);
		Assert.Equal(Ia.State.Sleep, ia.GetState());
		Assert.Equal(0.6f, ((CapsuleCollider)ia.collider).height);
		Engine.Run(50);
		Assert.Equal(Ia.State.Sleep, ia.GetState());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void ABlowAtMeleeDistanceTakesALifeFromTheHero()
	{
		hero = PlayInLevel("lvl");
		Ia ia = Pirate(new Vector3(0f, 0f, 1.9f), 180f);
		Animator animator = ia.GetComponentInChildren<Animator>();
		// With no ammo, the loop waits up to 400 frames for the guard to reach Attack, and the
		// hero must still be at full life.
		ia.ammo = 0;
		for (int i = 0; i < 400 && ia.GetState() != Ia.State.Attack; i++)
		{
			Engine.Step();
		}
		Assert.Equal(SaveData.hero.lifeMax, SaveData.hero.life);
		// The clip swings the anchor onto the hero with the hit value up.
		ia.transform.position += Vector3.forward * 8f;
		Engine.Step();
		// Single requires exactly one selected weapon on the guard; that anchor's damage is what
		// the hero must lose.
		Weapon anchor = ia.GetComponentsInChildren<Weapon>().Single(w => w.selected);
		animator.SetFloat("AttackHitR", 1f);
		ia.transform.position -= Vector3.forward * 8f;
		Engine.Run(20);
		// Life must drop by exactly one anchor's damage, so the raised AttackHitR counts as a
		// single hit over the 20 frames.
		Assert.Equal(SaveData.hero.lifeMax - anchor.damage, SaveData.hero.life);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void WondersAtASoundOrASleepingComrade()
	{
		hero = PlayInLevel("lvl");
		// Four walls box the hero into a 2.4-unit square, so neither guard can see him.
		Box("wallN", new Vector3(0f, 1.5f, 1.2f), new Vector3(3f, 3f, 0.2f));
		Box("wallS", new Vector3(0f, 1.5f, -1.2f), new Vector3(3f, 3f, 0.2f));
		Box("wallE", new Vector3(1.2f, 1.5f, 0f), new Vector3(0.2f, 3f, 3f));
		Box("wallW", new Vector3(-1.2f, 1.5f, 0f), new Vector3(0.2f, 3f, 3f));
		// The watcher at z = 4 has yaw 0 and faces +z, towards the sleeper at z = 10.
		Ia watcher = Pirate(new Vector3(0f, 0f, 4f), 0f);
		Ia sleeper = Pirate(new Vector3(0f, 0f, 10f), 0f);
		Engine.Step();
		// Knocks the sleeper out; 61 frames later the watcher must be in Wonder, and after 100
		// more it must have walked past z = 7 towards it.
		sleeper.SetDamage(5f, Vector3.zero);
		Engine.Run(61);
		Assert.Equal(Ia.State.Wonder, watcher.GetState());
		Engine.Run(100);
		Assert.True(watcher.transform.position.z > 7f);
		// Yaw 270 faces -x, towards the echo spawned at x = -8, which is 4 units away and inside
		// the echo's 6-unit radius.
		Ia listener = Pirate(new Vector3(-4f, 0f, 8f), 270f);
		Engine.Step();
		Utils.Instantiate("Prefabs/Utils/SoundEcho", new Vector3(-8f, 1f, 8f), Quaternion.identity).GetComponent<SoundEcho>().radius = 6f;
		Engine.Run(20);
		Assert.Equal(Ia.State.Wonder, listener.GetState());
		// The guard's floating text must contain one of these three lines.
		Assert.Contains(new[] { "Huh? What was that?", "Who's there?", "I heard something..." }, t => listener.GetComponentInChildren<TextMesh>().text.Contains(t));
		Engine.Run(100);
		Assert.True(listener.transform.position.x < -6f);
		// Waits up to 600 frames for the wonder to end, after which the guard must be back in
		// Normal.
		for (int i = 0; i < 600 && listener.GetState() == Ia.State.Wonder; i++)
		{
			Engine.Step();
		}
		Assert.Equal(Ia.State.Normal, listener.GetState());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void FloatsWhenItFallsInTheSea()
	{
		hero = PlayInLevel("lvl");
		// x = 30 lies beyond the edge of the 40-unit floor, which ends at 20; within 100 frames
		// the guard must be floating and KO, at a height between -1 and 0.
		Ia ia = Pirate(new Vector3(30f, -3f, 0f), 0f);
		Engine.Run(100);
		Assert.Equal(Ia.State.Float, ia.GetState());
		Assert.True(ia.IsKO());
		Assert.InRange(ia.transform.position.y, -1f, 0f);
		Assert.Empty(Exceptions());
	}
}
