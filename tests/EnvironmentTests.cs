/*
 * Checks environment behaviours: the sun and day-night cycle, clouds, water, trail and splash
 * effects, swaying lines, wind curls and grass, speech bubbles, and screen fades with cinema
 * stripes. MainCamera places a tagged camera at (10, 5, 20), whose x and z the sky objects follow.
 * Templates handed to generators sit under an inactive assets object, so their own components stay
 * inactive. At 0.02 s a frame, periods and run lengths are chosen so that angles, factors and
 * positions come out round.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EnvironmentTests : GameTest
{
	static Camera MainCamera()
	{
		GameObject camera = new GameObject("camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(10f, 5f, 20f);
		return camera.AddComponent<Camera>();
	}

	[Fact]
	public void SunTurnsAboutItsRightAxisOverItsPeriod()
	{
		GameObject sun = new GameObject("sun");
		// A 10 s period over 50 frames (1 s) is a tenth of a turn, 36 degrees.
		sun.AddComponent<SunControl>().period = 10f;
		Engine.Run(50);
		Assert.Equal(36f, Quaternion.Angle(Quaternion.identity, sun.transform.rotation), 2);
		Assert.True(Vector3.Dot(sun.transform.forward, Vector3.down) > 0.5f);
	}

	[Fact]
	public void DayTurnsToNightWithItsLightsFogAndSky()
	{
		Camera camera = MainCamera();
		DayManager day = DayManager.Get();
		// With a 10 s period: 10 frames is near the start, at full night; 250 frames is 5 s,
		// normalized time 0.5, at full day; 375 frames is 0.75, halfway back to night.
		day.period = 10f;
		Light sun = day.transform.Find("sun").light;
		Light moon = day.transform.Find("moon").light;
		Engine.Run(10);
		Assert.Equal(1f, day.GetNightFactor());
		Assert.Equal(0.4f, moon.intensity, 3);
		Assert.Equal(0f, sun.intensity, 3);
		Assert.Equal(day.nightAmbientLight, RenderSettings.ambientLight);
		Engine.Run(240);
		Assert.Equal(1f, day.GetDayFactor());
		Assert.Equal(0.8f, sun.intensity, 3);
		Assert.Equal(0f, moon.intensity, 3);
		Assert.Equal(1f, day.globalLightPower, 2);
		// The sun must sit 700 up over the camera's x and z, and the camera background must follow
		// the fog colour.
		Assert.True(Vector3.Distance(new Vector3(10f, 700f, 20f), sun.transform.position) < 0.1f);
		Assert.Equal(RenderSettings.fogColor, camera.backgroundColor);
		Assert.Equal(0.5f, day.normalizedTime, 2);
		Engine.Run(125);
		Assert.Equal(0.5f, day.GetNightFactor(), 2);
		// WeatherManager must give the same instance on each call, with one tagged object in the
		// scene.
		Assert.Same(WeatherManager.Get(), WeatherManager.Get());
		Assert.Single(GameObject.FindGameObjectsWithTag("WeatherManager"));
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void CloudsCircleFarAroundTheCamera()
	{
		MainCamera();
		GameObject assets = new GameObject("assets");
		assets.SetActive(false);
		GameObject cloud = new GameObject("cloud");
		cloud.transform.parent = assets.transform;
		cloud.AddComponent<CloudControl>();
		new GameObject("mesh").AddComponent<MeshRenderer>().transform.parent = cloud.transform;
		GameObject sky = new GameObject("sky");
		sky.transform.position = Vector3.up * 300f;
		CloudGenerator generator = sky.AddComponent<CloudGenerator>();
		generator.cloud = cloud;
		// Five clouds are expected as children of sky, each 2000 horizontally from the camera and
		// at the sky's height of 300.
		generator.nbClouds = 5;
		generator.scaleFactor = 0.5f;
		Engine.Run(2);
		Transform first = sky.transform.GetChild(0);
		// The first cloud's rotation is kept to check that it turns over the next 50 frames.
		Quaternion before = first.rotation;
		Engine.Run(50);
		Assert.Equal(5, sky.transform.childCount);
		foreach (Transform c in sky.transform)
		{
			Assert.Equal(2000f, Vector3.Distance(new Vector3(c.position.x, 0f, c.position.z), new Vector3(10f, 0f, 20f)), 1);
			Assert.Equal(300f, c.position.y);
			// Scale and material are checked against a range and a pattern because each cloud
			// varies.
			Assert.InRange(c.localScale.x, 150f, 300f);
			Assert.Matches("^clouds[234]$", c.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
		}
		Assert.NotEqual(before, first.rotation);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void WaterScrollsItsWavesAndDarkensAtNight()
	{
		MainCamera();
		GameObject sea = new GameObject("sea");
		sea.AddComponent<MeshRenderer>();
		sea.AddComponent<EnvironmentWater>();
		GameObject pond = new GameObject("pond");
		pond.AddComponent<MeshRenderer>();
		// A sleeping water keeps a fixed offset whatever the time.
		pond.AddComponent<EnvironmentWater>().sleeping = true;
		Engine.Run(50);
		Assert.Equal(1f, sea.renderer.material.GetFloat("_NightFactor"));
		Vector4 waves = sea.renderer.material.GetVector("_Offset");
		// After 1 s, the offset's y and w have moved by -0.89 and -0.685.
		Assert.Equal(-0.5f * 1.78f, waves.y, 3);
		Assert.Equal(-0.5f * 1.37f, waves.w, 3);
		Assert.True((new Vector4(-0.05f, -0.085f, 0f, 0.1f) - pond.renderer.material.GetVector("_Offset")).magnitude < 0.001f);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void DarkTrailsWiggleForwardFadeThenVanish()
	{
		GameObject trail = Utils.Instantiate("Prefabs/Effects/darkTrail", Vector3.zero, Quaternion.identity);
		Material tint = trail.GetComponent<TrailRenderer>().material;
		// After 0.5 s, the trail has moved more than 1.5 forward and is partly faded. By 3.3 s it
		// emits nothing and is invisible, and by 6.3 s it is destroyed.
		Engine.Run(25);
		Assert.True(trail.transform.position.z > 1.5f);
		Assert.InRange(tint.GetColor("_TintColor").a, 0.1f, 0.9f);
		Engine.Run(140);
		Assert.Equal(0f, trail.particleSystem.emissionRate);
		Assert.Equal(0f, tint.GetColor("_TintColor").a);
		Engine.Run(150);
		Assert.False(trail);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void RipplesAndSplashesSpreadFadeAndVanish()
	{
		GameObject ripples = Utils.Instantiate("Prefabs/Effects/waterRipples", Vector3.zero, Quaternion.identity);
		GameObject splash = Utils.Instantiate("Prefabs/Effects/waterSplash", Vector3.zero, Quaternion.identity);
		// After 0.5 s, the ripples are near alpha 0.75 and scale 1 and the splash has risen; both
		// are destroyed by 2.1 s.
		Engine.Run(25);
		Assert.Equal(0.75f, ripples.transform.Find("waterRipples").renderer.material.color.a, 1);
		Assert.Equal(1f, ripples.transform.localScale.x, 1);
		Assert.True(splash.transform.localScale.y > 0.5f);
		Assert.InRange(splash.transform.Find("waterSplash").renderer.material.color.a, 0.2f, 0.4f);
		Engine.Run(80);
		Assert.False(ripples);
		Assert.False(splash);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void LinesSwayInTheWindAndDimAtNight()
	{
		MainCamera();
		GameObject rope = new GameObject("rope");
		rope.transform.parent = new GameObject("post").transform;
		rope.transform.parent.position = new Vector3(10f, 0f, 0f);
		rope.AddComponent<LineRenderer>();
		MeshFilter filter = rope.AddComponent<MeshFilter>();
		filter.sharedMesh = new Mesh();
		// The vertices run straight down 3 units, which gives length 3, a downward rotation axis
		// and a texture repeated 3 times along the line.
		filter.sharedMesh.vertices = new[] { Vector3.zero, Vector3.down, new Vector3(0f, -3f, 0f) };
		Line line = rope.AddComponent<Line>();
		line.SetLine(filter, "chain");
		Assert.Equal(3f, line.length);
		Assert.Equal(Vector3.down, line.rotationAxis);
		Assert.Equal("chain", rope.GetComponent<LineRenderer>().sharedMaterial.name);
		float largest = 0f;
		// The swing is tracked over 100 frames (2 s); its peak must fall between 5 and about 10
		// degrees while the rope stays at its post.
		for (int i = 0; i < 100; i++)
		{
			Engine.Step();
			largest = Mathf.Max(largest, Quaternion.Angle(Quaternion.identity, rope.transform.rotation));
		}
		Assert.InRange(largest, 5f, 10.01f);
		Assert.Equal(0f, Vector3.Distance(new Vector3(10f, 0f, 0f), rope.transform.position), 3);
		Assert.Equal(new Vector2(3f, 1f), rope.GetComponent<LineRenderer>().material.mainTextureScale);
		// The material's red channel must follow the global light power.
		Assert.Equal(DayManager.Get().globalLightPower, rope.GetComponent<LineRenderer>().sharedMaterial.color.r, 3);
		Assert.Empty(Exceptions());
	}

	// A wind curl generator over a zone of half-size 5 x 1 x 5 at 10 m up, spawning often.
	static WindCurlGenerator WindZone(int maxCurls)
	{
		GameObject assets = new GameObject("assets");
		assets.SetActive(false);
		GameObject curl = new GameObject("windCurl");
		curl.transform.parent = assets.transform;
		new GameObject("curl").AddComponent<Animation>().transform.parent = curl.transform;
		GameObject zone = new GameObject("zone");
		zone.transform.position = new Vector3(0f, 10f, 0f);
		zone.transform.localScale = new Vector3(5f, 1f, 5f);
		WindCurlGenerator generator = zone.AddComponent<WindCurlGenerator>();
		generator.windCurl = curl;
		// A 0.05 s period spawns curls often enough that some exist within the 100 frames.
		generator.period = 0.05f;
		generator.maxCurls = maxCurls;
		return generator;
	}

	[Fact]
	public void WindCurlsAndGrassTuftsStirInTheirZone()
	{
		WindZone(20);
		Engine.Run(100);
		// Spawned curls are found under the dynamic transform and must stay inside the zone: x
		// within 5 either side and y within 1 of 10.
		Transform[] curls = Utils.GetDynamicTransform().Cast<Transform>().ToArray();
		Assert.NotEmpty(curls);
		Assert.All(curls, c => Assert.InRange(c.position.x, -5f, 5f));
		Assert.All(curls, c => Assert.InRange(c.position.y, 9f, 11f));
		// With IsPlaying as the filter, Contains passes when any of the three clip names is
		// playing.
		Assert.All(curls, c => Assert.Contains(new[] { "windCurl1", "windCurl2", "windCurl3" }, c.GetComponentInChildren<Animation>().IsPlaying));
		GameObject tuft = new GameObject("tuft");
		Animation wind = new GameObject("grass").AddComponent<Animation>();
		wind.transform.parent = tuft.transform;
		tuft.AddComponent<GrassTuftControl>();
		Engine.Step();
		// The tuft must set its wind clip to half speed and its scale to between 0.5 and 1.5.
		Assert.Equal(0.5f, wind["grassTuft_001_wind_1_250"].speed);
		Assert.InRange(tuft.transform.localScale.x, 0.5f, 1.5f);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void SpeakersShowTheirSentencesInTurnInABubble()
	{
		MainCamera();
		GameObject pirate = new GameObject("pirate");
		Speaker speaker = pirate.AddComponent<Speaker>();
		speaker.localOffset = Vector3.up * 2f;
		Engine.Step();
		// Sentences queue: the first shows in its given colour, and the second follows about 20
		// frames later in the default white.
		speaker.AddSentence("Hi", Color.red);
		speaker.AddSentence("Bye");
		Engine.Run(20);
		Transform bubble = pirate.transform.Find("globalText");
		TextMesh text = bubble.GetComponentInChildren<TextMesh>();
		Assert.Equal(1f, bubble.localScale.x, 1);
		Assert.Equal(new Vector3(0f, 2f, 0f), bubble.localPosition);
		Assert.Equal("<color=\"#ff0000ff\">Hi</color>", text.text);
		Assert.Equal(0.5f, bubble.Find("bubble(Clone)").localScale.x);
		Engine.Run(20);
		Assert.Equal("<color=\"#ffffffff\">Bye</color>", text.text);
		// ReplaceSentence swaps the shown text on the next frame; with nothing left in the queue,
		// the bubble then shrinks away.
		speaker.ReplaceSentence("Zzz...", Color.black);
		Engine.Step();
		Assert.Equal("<color=\"#000000ff\">Zzz...</color>", text.text);
		Engine.Run(130);
		Assert.True(bubble.localScale.x < 0.01f);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TheScreenFadesAndCinemaStripesCloseInWhenPlayStops()
	{
		GameManager.Get();
		FadeScreenManager fade = FadeScreenManager.Get();
		StripesManager stripes = new GameObject("stripes").AddComponent<StripesManager>();
		stripes.blackTex = (Texture)Resources.Load("Textures/black", typeof(Texture));
		// Height of the tallest GUI rect drawn at depth 20 in the last frame, which the test reads
		// as a cinema stripe.
		System.Func<float> stripe = () => GUI.lastFrame.Where(r => r.depth == 20).Max(r => r.rect.height);
		Engine.Run(25);
		// Halfway through the opening fade the stripes are open; once the fade completes, they
		// have closed.
		Assert.Equal(0.5f, fade.GetFactor(), 1);
		Assert.True(stripe() > 50f);
		Engine.Run(100);
		Assert.Equal(1f, fade.GetFactor());
		Assert.True(stripe() < 1f);
		fade.FadeOut();
		Engine.Run(60);
		Assert.Equal(0f, fade.GetFactor());
		Assert.True(stripe() > 50f);
		// After FadeIn, the factor stays at 0 for at least 20 frames before reaching 1.
		fade.FadeIn();
		Engine.Run(20);
		Assert.Equal(0f, fade.GetFactor());
		Engine.Run(60);
		Assert.Equal(1f, fade.GetFactor());
		GameManager.SetCutSceneInGameState();
		Engine.Run(60);
		// In cut-scene state, the stripes settle at 8% of the screen height.
		Assert.Equal(0.08f * UnityEngine.Screen.height, stripe(), 0);
		Assert.Empty(Exceptions());
	}
}
