/*
 * Drives the main camera of a played level with axis input and checks its distance and angle to a
 * point 1.5 units above the hero. It also covers shake and depth of field after damage,
 * field-of-view changes, and the hero fading when the camera comes close. Each axis is held for
 * some frames and then zeroed for one more frame, so results are read after input stops.
 */
using UnityEngine;
using Xunit;

public class CameraTests : GameTest
{
	/// <summary>
	/// The point every camera distance assertion is measured from.
	/// </summary>
	static Vector3 LookAt(GameObject hero)
	{
		return hero.transform.position + 1.5f * Vector3.up;
	}

	[Fact]
	public void FollowsAndOrbitsTheHero()
	{
		GameObject hero = PlayInLevel("lvl");
		Transform camera = Camera.main.transform;
		Input.SetAxis("Vertical", 1f);
		Engine.Run(50);
		Input.SetAxis("Vertical", 0f);
		Engine.Step();
		Assert.Equal(5f, Vector3.Distance(camera.position, LookAt(hero)), 2);
		// After walking forward, the camera must sit 5 units from the look point and behind the
		// hero along z.
		Assert.True(camera.position.z < hero.transform.position.z - 4f);
		Assert.True(Vector3.Dot(camera.forward, (LookAt(hero) - camera.position).normalized) > 0.999f);
		Input.SetAxis("Mouse X", 1f);
		Engine.Run(15);
		Input.SetAxis("Mouse X", 0f);
		Engine.Step();
		// 15 frames of Mouse X swing the camera to 5 units on the hero's -x side, a quarter turn
		// from behind.
		Assert.Equal(-5f, (camera.position - LookAt(hero)).x, 1);
		Input.SetAxis("Mouse Y", -1f);
		Engine.Run(30);
		Input.SetAxis("Mouse Y", 0f);
		Engine.Step();
		// 30 frames of Mouse Y -1 tilt the view to 10 degrees from straight down.
		Assert.Equal(10f, Vector3.Angle(Vector3.down, camera.forward), 1);
		Input.SetAxis("Mouse ScrollWheel", 1f);
		Engine.Run(3);
		Input.SetAxis("Mouse ScrollWheel", 0f);
		Engine.Step();
		Assert.Equal(0.5f, Vector3.Distance(camera.position, LookAt(hero)), 2);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void ShakesBlursAndWidensTheView()
	{
		GameObject hero = PlayInLevel("lvl");
		Camera camera = Camera.main;
		DepthOfFieldScatter depth = camera.GetComponent<DepthOfFieldScatter>();
		// A hit of strength 3 sets the aperture to 3 and shakes the camera off its 5 unit distance
		// for less than 30 frames.
		hero.GetComponent<MainCharacterControl>().Damage(1f, Vector3.zero, 3, "fistRoot");
		Engine.Step();
		Assert.Equal(3f, depth.aperture, 0);
		Assert.NotEqual(5f, Vector3.Distance(camera.transform.position, LookAt(hero)), 2);
		Engine.Run(30);
		Assert.Equal(5f, Vector3.Distance(camera.transform.position, LookAt(hero)), 2);
		Engine.Run(100);
		Assert.True(depth.aperture < 0.1f);
		// Low life must raise the aperture above 1.5 again after it has decayed.
		SaveData.hero.life = 1f;
		Engine.Run(10);
		Assert.True(depth.aperture > 1.5f);
		MouseCameraControl control = camera.GetComponent<MouseCameraControl>();
		// SetFov must be called every frame to hold 85; once the calls stop, the view returns to
		// 60 within 50 frames.
		for (int i = 0; i < 50; i++)
		{
			control.SetFov(85f, 0.1f);
			Engine.Step();
		}
		Assert.Equal(85f, camera.fieldOfView, 0);
		Engine.Run(50);
		Assert.Equal(60f, camera.fieldOfView, 0);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void FadesTheHeroWhenItComesClose()
	{
		GameObject hero = PlayInLevel("lvl");
		Material skin = hero.GetComponentInChildren<SkinnedMeshRenderer>().material;
		// One frame of scroll 0.4 brings the camera to 1 unit, close enough to swap in the
		// transparent shader at alpha 1/3; scrolling back out restores the opaque toon shader.
		Input.SetAxis("Mouse ScrollWheel", 0.4f);
		Engine.Step();
		Input.SetAxis("Mouse ScrollWheel", 0f);
		Engine.Run(20);
		Assert.Equal(1f, Camera.main.GetComponent<MouseCameraControl>().DistanceToTarget(), 2);
		Assert.Equal("Custom/TransparentLightedToon", skin.shader.name);
		Assert.Equal(1f / 3f, skin.color.a, 2);
		Input.SetAxis("Mouse ScrollWheel", -0.4f);
		Engine.Step();
		Input.SetAxis("Mouse ScrollWheel", 0f);
		Engine.Run(20);
		Assert.Equal("Toon/Lighted", skin.shader.name);
		Assert.Equal(1f, skin.color.a);
		Assert.Empty(Exceptions());
	}
}
