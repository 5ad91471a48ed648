/*
 * Spins the child named magnetiteEngineHalo backwards about its local Y axis, at speed full turns
 * per second.
 */
using UnityEngine;

public class MagnetiteEngine : MonoBehaviour {
	public float speed = 1.0f;

	private Transform halo;

	// Use this for initialization
	void Start () {
		halo = transform.Find("magnetiteEngineHalo");
	}
	
	// Update is called once per frame
	void Update () {
		halo.rotation *= Quaternion.Euler(0, - 360.0f * speed * Time.deltaTime, 0);
	}
}
