using UnityEngine;

public class SunControl : MonoBehaviour {

	public float period = 10.0f; // in seconds

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate (Vector3.right*Time.deltaTime * 360.0f / period);
	}
}
