/*
 * Turns to face target every frame while sliding along world X by a random 0.02–0.06 units per
 * frame.
 */
using UnityEngine;

public class TrackTransform : MonoBehaviour {
	public Transform target;

	private float speed;

	// Use this for initialization
	void Start () {
		speed = Random.Range(0.02f, 0.06f);
	}
	
	// Update is called once per frame
	void Update () {
		transform.LookAt(target);
		transform.position += Vector3.right * speed;
	}
}
