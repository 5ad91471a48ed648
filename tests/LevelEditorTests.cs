/*
 * Checks LevelEditorManager's rebuild of a source level. Children whose names start with pp become
 * prefab instances under a levelGenerated object, collider children move under levelColliders with
 * a mesh collider and the Climbable tag, and NoRender children stay in place with their renderer
 * off. Generate attaches the manager to the given level, runs one frame and finds the result by
 * name.
 */
using UnityEngine;
using Xunit;

public class LevelEditorTests : GameTest
{
	static GameObject Child(GameObject parent, string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		go.transform.parent = parent.transform;
		return go;
	}

	static GameObject Generate(GameObject level)
	{
		// Only levelFbx is set before the frame runs; the manager builds from that transform.
		new GameObject("levelEditor").AddComponent<LevelEditorManager>().levelFbx = level.transform;
		Engine.Step();
		return GameObject.Find(level.name + "Generated");
	}

	[Fact]
	public void TheLevelIsBuiltFromItsPrefabMarkersAndColliders()
	{
		// Loads the prefabs ahead of the build; ppUnknown_003 matches none of them, and the
		// generated level holds only the palm.
		Resources.Load("Prefabs/Env/palm");
		Resources.Load("Prefabs/Env/crateroot");
		Resources.Load("Prefabs/Env/lamp");
		Resources.Load("Prefabs/Town/lamp");
		GameObject island = new GameObject("island");
		GameObject palm = Child(island, "ppPalm_001", new Vector3(3f, 0f, 4f));
		// The asserts expect scale (1, 2, 3) to come back as (1, 3, 2) and the rotation to gain 90
		// degrees about x.
		palm.transform.localScale = new Vector3(1f, 2f, 3f);
		palm.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
		Child(palm, "ppCrate.002", new Vector3(3f, 1f, 4f));
		Child(island, "ppUnknown_003", Vector3.zero);
		Child(island, "rockCollider", Vector3.zero);
		Child(island, "seaNoRender", Vector3.zero).AddComponent<MeshRenderer>();
		Transform generated = Generate(island).transform;
		Assert.Equal(1, generated.childCount);
		Transform tree = generated.GetChild(0);
		// Instance names end with a running count: the palm gets 0 and the crate nested under it
		// gets 1.
		Assert.Equal("palm(Clone)0", tree.name);
		Assert.Equal(new Vector3(3f, 0f, 4f), tree.position);
		Assert.Equal(new Vector3(1f, 3f, 2f), tree.localScale);
		Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(90f, 30f, 0f), tree.rotation), 1);
		Assert.Equal("crateroot(Clone)1", tree.GetChild(0).name);
		Assert.Equal(0f, Vector3.Distance(new Vector3(3f, 1f, 4f), tree.GetChild(0).position), 3);
		GameObject rock = GameObject.Find("islandColliders/rockCollider");
		Assert.NotNull(rock.GetComponent<MeshCollider>());
		Assert.Equal("Climbable", rock.tag);
		// Of the four source children, only seaNoRender is left, with its renderer turned off.
		Assert.Equal(1, island.transform.childCount);
		Assert.False(island.transform.GetChild(0).renderer.enabled);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void ARebuildReplacesTheOldOneAndLeavesUprightPrefabsUntilted()
	{
		((GameObject)Resources.Load("Prefabs/Env/mast")).transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		// The mast prefab is tilted 90 degrees about x, yet its instance must come out with no
		// rotation, and this older shipGenerated must be gone.
		GameObject old = new GameObject("shipGenerated");
		GameObject ship = new GameObject("ship");
		Child(ship, "ppMast_1", Vector3.zero);
		GameObject generated = Generate(ship);
		// Unity compares a destroyed object as false, so this checks that the rebuild destroyed
		// the old object.
		Assert.False(old);
		Assert.Equal(Quaternion.identity, generated.transform.GetChild(0).rotation);
	}
}
