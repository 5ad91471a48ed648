/*
 * Each LateUpdate and FixedUpdate, copies the world position and rotation of transform t onto this
 * object.
 */
using UnityEngine;

public class CopyTransform : MonoBehaviour {

	public Transform t;
	// Use this for initialization
	void Start () {
	}
	
	void LateUpdate()
	{
		transform.position = t.transform.position;
		transform.rotation = t.transform.rotation;
	}
	
	void FixedUpdate()
	{
		transform.position = t.transform.position;
		transform.rotation = t.transform.rotation;
	}
}
