/*
 * Plays the music of highest priority among those asked for (music zones, the intro theme) at
 * the master manager's music volume. Of equal priorities the last asked for plays.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Music sets each request's music volume directly; the master volume is applied to the whole
/// source each frame in Update.
/// </summary>
public class MusicManager : MonoBehaviour
{
	/// <summary>
	/// One request: the clip, its priority and whether it loops once chosen.
	/// </summary>
	class Music
	{
		public AudioClip clip;
		public int priority;
		public bool loop;
	}

	List<Music> musics = new List<Music>();

	public static MusicManager Get()
	{
		GameObject g = GameObject.FindGameObjectWithTag("MusicManager");
		if (g == null)
		{
			g = (GameObject)(Instantiate(Resources.Load("Prefabs/Utils/Managers/musicManager")));
		}
		return g.GetComponent<MusicManager>();
	}

	public void AddMusic(AudioClip clip, int priority)
	{
		AddMusic(clip, priority, true);
	}

	public void AddMusic(string name, int priority, bool loop)
	{
		AddMusic((AudioClip)Resources.Load("Music/" + name, typeof(AudioClip)), priority, loop);
	}

	void AddMusic(AudioClip clip, int priority, bool loop)
	{
		// Removing the clip before adding it keeps each clip in the list at most once, and moves a
		// repeated request to the end, where it wins ties in GetCurrentMusic.
		musics.RemoveAll(m => m.clip == clip);
		musics.Add(new Music { clip = clip, priority = priority, loop = loop });
	}

	public void RemoveMusic(AudioClip clip)
	{
		musics.RemoveAll(m => m.clip == clip);
	}

	public void RemoveMusic(string name)
	{
		musics.RemoveAll(m => m.clip != null && m.clip.name == name);
	}

	AudioClip GetCurrentMusic()
	{
		Music current = null;
		foreach (Music m in musics)
		{
			// The >= lets a later entry of equal priority replace an earlier one: with a zone at 1
			// and then the intro at 1, the intro plays.
			if (current == null || m.priority >= current.priority)
			{
				current = m;
			}
		}
		return current == null ? null : current.clip;
	}

	void Update()
	{
		AudioClip clip = GetCurrentMusic();
		// The source is restarted only when the chosen clip changes, so the same music keeps
		// playing across frames without restarting.
		if (clip != audio.clip)
		{
			audio.Stop();
			audio.clip = clip;
			audio.loop = musics.Exists(m => m.clip == clip && m.loop);
			if (clip != null)
			{
				audio.Play();
			}
		}
		audio.volume = MasterManager.Get().currentMusicVolume;
	}
}
