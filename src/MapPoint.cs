/*
 * Marks a map location: it spawns a particle effect at its spot under its level's dynamic
 * transform, emits 10 particles per second once the story holds "<mapName>Map", and passes its
 * localized name to the notification manager when the player enters its trigger.
 */
using UnityEngine;

public class MapPoint : MonoBehaviour 
{
	ParticleSystem particles;

	[HideInInspector]
	public string mapName = "";
	public string nameKey = "";

	// Use this for initialization
	void Start () 
	{
		mapName = Utils.GetTopParent (gameObject).name.Replace ("Generated", "");
		GameObject particleO = (GameObject)Instantiate (Resources.Load ("Prefabs/Effects/Particles/mapPointParticles"), transform.position, transform.rotation);
		particleO.transform.parent = Utils.GetDynamicTransform (Utils.GetLevelOf (gameObject));
		particles = particleO.GetComponent<ParticleSystem> ();
	}
	
	// Update is called once per frame
	void Update () {
		float newEmissionRate = 0;
		if (SaveData.story.ContainsKey (mapName+"Map"))
			newEmissionRate = 10;
		particles.emissionRate = newEmissionRate;
	}

	void OnTriggerEnter(Collider other)
	{
		if (Utils.GetPlayer (other.gameObject) != null) 
		{
			NotificationManager.Get().SetMapPoint( MasterManager.Get().globalLocalization.GetLine(nameKey));
		}
	}

	void OnGUI()
	{
	}
}
