using UnityEngine;

public class MusicZone : MonoBehaviour 
{
	public AudioClip music; //set this variable to the wanted music clip
	public int priority = 1;

	// Use this for initialization
	void Start () 
	{
	
	}
	// Update is called once per frame
	void Update () 
	{
		
	}

	void OnTriggerEnter(Collider other)
	{
		if (Utils.GetPlayer (other.gameObject) != null) 
		{
			MusicManager.Get().AddMusic(music, priority);
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (Utils.GetPlayer (other.gameObject) != null) 
		{
			MusicManager.Get().RemoveMusic(music);
		}
	}

	void OnDisable()
	{
		if(GameObject.FindGameObjectWithTag("MusicManager") != null)
		{
			MusicManager.Get().RemoveMusic(music);
		}
	}
}
