/*
 * Queues an animation clip name and plays it on this object's Animation component in the next
 * Update, holding it until an object tagged Player exists.
 */
using UnityEngine;

public class CutSceneManager : MonoBehaviour {
	GameObject player;
	string nextAnim = string.Empty;
	// Use this for initialization
	void Start () {
		player=GameObject.FindGameObjectWithTag("Player");
	}
	public static CutSceneManager Get()
	{
		GameObject go = GameObject.FindGameObjectWithTag("CutSceneManager");
		if(go == null) {
			go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Utils/Managers/cutSceneManager"));
		}
		return go.GetComponent<CutSceneManager>();
	}
	void PlayAnim()
	{
		nextAnim = animation.clip.name;
	}
	public void Play(string anim)
	{
		nextAnim = anim;
	}
	// Update is called once per frame
	void Update () {
		// Start is retried each frame, so a queued clip waits until the Player-tagged object
		// appears.
		if(!player)
			Start();
		if(!player)
			return;
		if(nextAnim != string.Empty) {
			animation.Play(nextAnim);
			nextAnim = string.Empty;
		}
	}
}
