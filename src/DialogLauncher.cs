/*
 * When an object that Utils.GetPlayer accepts enters the trigger, plays the dialog for dialogKey
 * once and marks it in SaveData.story; any later entry destroys this object.
 */
using UnityEngine;

public class DialogLauncher : MonoBehaviour {

	public string dialogKey =string.Empty; // the key for the dialog
	
	void Start () {
	
	}
	
	void Update () {
		
	}
	
	void OnTriggerEnter(Collider other)
	{
		Debug.Log ("trigger enter "+other.gameObject.name);
		if(Utils.GetPlayer(other.gameObject))
		{
			if(!SaveData.story.ContainsKey(dialogKey+"Said"))
			{
				// get the dialog player
				MasterManager.Get().GetComponent<DialogPlayer>().Play(dialogKey);
				SaveData.story.Add(dialogKey+"Said","Said");
			}else{
				Destroy(gameObject);
			}
		}
	}
}
