/*
 * Spawns nbClouds copies of the cloud prefab at the origin and parents them here. The parent is
 * what gives CloudControl its height. The shared scale and speed factors are passed to each copy.
 */
using UnityEngine;

public class CloudGenerator : MonoBehaviour {

	public GameObject cloud;
	public int nbClouds = 500;
	
	public float scaleFactor = 1.0f;
	public float speedFactor = 1.0f;
	
	// Use this for initialization
	void Start () {
		for (int i = 0; i < nbClouds; i++) {
			GameObject c = Instantiate (cloud, Vector3.zero, Quaternion.identity) as GameObject;
			c.transform.parent = this.transform;

			// The prefab must carry a CloudControl, or this lookup returns null and the next line
			// throws.
			CloudControl cc = c.GetComponent<CloudControl>();
			cc.scaleFactor = scaleFactor;
			cc.speedFactor = speedFactor;
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
