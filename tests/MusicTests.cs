/*
 * Checks how the music manager picks what its AudioSource plays, from zones and from direct
 * requests. Zone builds a box around a point and gives it a clip and a priority. The first test
 * moves a zone off the hero and then changes level. The second feeds equal priorities and a
 * non-looping theme straight to the manager. Each assertion follows engine steps that give the
 * manager time to react.
 */
using UnityEngine;
using Xunit;

public class MusicTests : GameTest
{
	static GameObject Zone(string music, int priority, Vector3 position)
	{
		// The box is 10 units on each side and centred on the given point, so a hero standing
		// there starts inside it.
		GameObject zone = Box(music + "Zone", position, Vector3.one * 10f, "Untagged", true);
		zone.AddComponent<MusicZone>().music = (AudioClip)Resources.Load("Music/" + music, typeof(AudioClip));
		zone.GetComponent<MusicZone>().priority = priority;
		return zone;
	}

	[Fact]
	public void MusicZonesPlayTheHighestPriorityUntilTheHeroLeavesThem()
	{
		GameObject hero = BootInLevel("musicLevel");
		AudioSource music = MusicManager.Get().audio;
		// Fight has priority 5 and village has priority 1, so fight must win while the hero is
		// inside both.
		GameObject fight = Zone("fight", 5, hero.transform.position);
		Engine.Run(2);
		GameObject village = Zone("village", 1, hero.transform.position);
		Engine.Run(2);
		Assert.Equal("fight", music.clip.name);
		Assert.True(music.isPlaying && music.loop);
		Assert.True(music.volume > 0f);
		Assert.Equal(MasterManager.Get().currentMusicVolume, music.volume);
		// Moving the fight zone 50 units away leaves the hero outside its 10-unit box, so only the
		// village zone still applies.
		fight.transform.position += Vector3.right * 50f;
		Engine.Run(2);
		Assert.Equal("village", music.clip.name);
		// The new level has none of these zones, so the source is expected to be emptied and
		// stopped.
		Application.LoadLevel("otherLevel");
		Engine.Run(2);
		Assert.Null(music.clip);
		Assert.False(music.isPlaying);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void OfEqualPrioritiesTheLastAskedPlaysAndTheIntroThemeOnce()
	{
		Boot();
		MusicManager manager = MusicManager.Get();
		AudioClip a = (AudioClip)Resources.Load("Music/a", typeof(AudioClip));
		// Both clips share priority 2, so the later request, b, plays; asking for a again moves it
		// back on top.
		manager.AddMusic(a, 2);
		manager.AddMusic((AudioClip)Resources.Load("Music/b", typeof(AudioClip)), 2);
		Engine.Step();
		Assert.Equal("b", manager.audio.clip.name);
		manager.AddMusic(a, 2);
		Engine.Step();
		Assert.Equal("a", manager.audio.clip.name);
		// False asks for a non-looping clip by name; removing it falls back to a, which loops
		// again.
		manager.AddMusic("introTheme", 2, false);
		Engine.Step();
		Assert.Equal("introTheme", manager.audio.clip.name);
		Assert.False(manager.audio.loop);
		manager.RemoveMusic("introTheme");
		Engine.Step();
		Assert.Equal("a", manager.audio.clip.name);
		Assert.True(manager.audio.loop && manager.audio.isPlaying);
	}
}
