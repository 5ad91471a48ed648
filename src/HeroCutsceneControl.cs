/*
 * Cutscene hooks for the hero. Run start and end toggle the Animator's IsRunning flag and the run
 * smoke rate on MainCharacterControl. Sleep start and end toggle IsSleeping and create or destroy
 * a "z" particle effect attached to the head bone.
 */
using UnityEngine;

public class HeroCutsceneControl : MonoBehaviour {
	
	GameObject z;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	void StartRun(){
		Debug.Log("start run");
		gameObject.GetComponent<MainCharacterControl>().SetRunSmokeRate(7f);
		gameObject.GetComponentInChildren<Animator>().SetBool("IsRunning", true);
	}
	void EndRun (){
		Debug.Log("end run");
		gameObject.GetComponent<MainCharacterControl>().SetRunSmokeRate(0f);
		gameObject.GetComponentInChildren<Animator>().SetBool("IsRunning", false);
	}
	public void StartSleep() {
		Debug.Log("start zzzz");
		gameObject.GetComponentInChildren<Animator>().SetBool("IsSleeping", true);
		// Only one effect exists at a time, so repeated StartSleep calls reuse it. If the bone
		// path is not found, Find returns null and the effect is left unparented.
		if (!z) {
			z = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/Particles/z"));
			z.transform.parent = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/neck/head");
			z.transform.localPosition = new Vector3(-0.1f, 0, -0.3f);
			z.transform.localRotation = Quaternion.identity;
		}
	}
	
	public void EndSleep() {
		Debug.Log("end zzzz");
		gameObject.GetComponentInChildren<Animator>().SetBool("IsSleeping", false);
		if (z) {
			Debug.Log("Destroy " + z);
			Destroy(z);
		}
	}
}
