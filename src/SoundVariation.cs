/*
 * Randomizes the attached AudioSource's pitch and volume around the values it had at Awake, and
 * can play it on Start.
 */
using UnityEngine;

public class SoundVariation : MonoBehaviour {

	public bool enableVariation = true;
	public float pitchVariation = 0.1f;
	public float volumeVariation = 0.1f;
	public bool playOnStart = false;

	float initialVolume;
	float initialPitch;

	public void ReInitVolumeAndPitch ()
	{
		if (enableVariation)
		{
			audio.pitch = Random.Range (initialPitch - pitchVariation, initialPitch + pitchVariation);
			// Volume can only drop, by up to volumeVariation. Pitch with a variation of 0.1 around
			// 1 lands between 0.9 and 1.1.
			audio.volume = Random.Range (initialVolume - volumeVariation, initialVolume);
		}
	}

	void Awake ()
	{
		initialVolume = audio.volume;
		initialPitch = audio.pitch;
		ReInitVolumeAndPitch ();
	}
	
	// Use this for initialization
	void Start () 
	{
		if (playOnStart)
			audio.Play();
	}
}
