using UnityEngine;

public class IdentityRotation : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		transform.rotation = Quaternion.identity;
	
	}
}
