/*
 * Checks the world wrap, which moves objects back towards the origin once they pass a coordinate
 * limit. In the first test the hero rides a turtle over the limit, with a nearby wild turtle, a
 * distant turtle and a plain object on the teleport list. The second test checks that nothing
 * moves inside the limit, that a repeated or destroyed entry does no harm, and that one axis can
 * wrap on its own.
 */
using UnityEngine;
using Xunit;

public class TeleportTests : GameTest
{
	[Fact]
	public void PastTheLimitTheHeroHisTurtleAndTheListedObjectsComeBackTowardsTheOrigin()
	{
		GameObject hero = BootInLevel("sea");
		Engine.Run(60);
		SaveData.hero.swimEnabled = true;
		hero.GetComponent<MainCharacterControl>().SetTurtleState(hero.transform.position);
		GameObject ridden = Utils.GetTopParent(hero);
		Assert.NotNull(ridden.GetComponent<TurtleControl>());
		// X of 3001 turns into -2999 and z of -3001 into 2999, a shift of (-6000, +6000). Every
		// listed object moves by that same shift, so the wild turtle's z of -2990, inside the
		// limit on its own, still becomes 3010.
		ridden.transform.position = new Vector3(3001f, 0f, -3001f);
		GameObject wild = Utils.Instantiate("Prefabs/Animals/turtle", new Vector3(3020f, 0f, -2990f), Quaternion.identity);
		TeleportUtils.AddToTeleportList(wild);
		// This turtle lies about 500 units away, so only the wild one counts as nearby, before and
		// after the shift.
		TeleportUtils.AddToTeleportList(Utils.Instantiate("Prefabs/Animals/turtle", new Vector3(3000f, 0f, -2500f), Quaternion.identity));
		GameObject foam = new GameObject("foam");
		foam.transform.position = new Vector3(3010f, 0f, -3005f);
		TeleportUtils.AddToTeleportList(foam);
		Assert.Equal(1, TeleportUtils.GetNearbyTurtleNb());
		// The trail under the wild turtle's arm is expected to be destroyed during the move and to
		// leave exactly one child behind.
		Transform arm = wild.transform.Find("turtle/turtleArmature/root/arm1_l/arm2_l/arm3_l/armTrail_l");
		GameObject trail = arm.GetChild(0).gameObject;
		Engine.Step();
		Assert.Equal(new Vector3(-2990f, 0f, 2995f), foam.transform.position);
		Assert.Equal(new Vector2(-2999f, 2999f), new Vector2(ridden.transform.position.x, ridden.transform.position.z));
		Assert.Equal(new Vector2(-2980f, 3010f), new Vector2(wild.transform.position.x, wild.transform.position.z));
		Assert.True(Vector3.Distance(hero.transform.position, ridden.transform.position) < 2f);
		Assert.False(trail);
		Assert.Equal(1, arm.childCount);
		Assert.Equal(1, TeleportUtils.GetNearbyTurtleNb());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void OnlyPastTheLimitAndEachObjectOnce()
	{
		// Called once before anything is listed; it must not throw.
		TeleportUtils.CheckTeleport();
		GameObject boat = new GameObject("boat");
		GameObject player = new GameObject("hero");
		player.tag = "Player";
		player.transform.parent = boat.transform;
		boat.transform.position = new Vector3(-2999f, 0f, 2999f);
		TeleportUtils.AddToTeleportList(boat);
		// Listing the boat twice must still move it only once, since a double shift would put x at
		// 8999.
		TeleportUtils.AddToTeleportList(boat);
		GameObject gone = new GameObject("gone");
		TeleportUtils.AddToTeleportList(gone);
		// A destroyed entry left in the list must be passed over without an exception.
		Object.DestroyImmediate(gone);
		TeleportUtils.CheckTeleport();
		Assert.Equal(new Vector3(-2999f, 0f, 2999f), boat.transform.position);
		boat.transform.position = new Vector3(-3001f, 0f, 2999f);
		TeleportUtils.CheckTeleport();
		// Only x crossed the limit, so only x wraps, from -3001 to 2999, while z stays at 2999.
		Assert.Equal(new Vector3(2999f, 0f, 2999f), boat.transform.position);
		Assert.Empty(Exceptions());
	}
}
