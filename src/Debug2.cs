using UnityEngine;

public class Debug2 : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Debug.Log ("youpi");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
