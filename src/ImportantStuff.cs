/*
 * Spawns a particle effect here unless the story or dialog stop key is already saved. Each frame
 * it then checks those keys, and once either appears it stops emission, destroys the effect after
 * five seconds and disables itself.
 */
using UnityEngine;

public class ImportantStuff : MonoBehaviour {
	
	public string storyStopKey = string.Empty;
	public string dialogStopKey = string.Empty;
	
	GameObject particleEffect;
	
	void Start () {
		
		if(!SaveData.story.ContainsKey(storyStopKey)&&!SaveData.dialogs.ContainsKey(dialogStopKey))
		{
			particleEffect = (GameObject) Instantiate(
				Resources.Load("Prefabs/Effects/Particles/importantStuff"), transform.position, Quaternion.identity);
			particleEffect.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
		}
	}
	
	void Update () {
		
		OnDestroy();
	}
	
	void OnDestroy()
	{
		if(particleEffect)
		{
			if(SaveData.story.ContainsKey(storyStopKey)||SaveData.dialogs.ContainsKey(dialogStopKey))
			{
				particleEffect.GetComponent<ParticleSystem>().emissionRate = 0;
				GameObject.Destroy(particleEffect,5);
				this.enabled = false;
			}
		}
	}
}
