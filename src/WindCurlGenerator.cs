/*
 * Spawns animated wind curls at random points in a box around this object, averaging one every
 * period seconds, with at most maxCurls alive at a time. Destroyed curls are pruned from the list
 * each frame, which frees room for new ones.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindCurlGenerator : MonoBehaviour {

	public GameObject windCurl;

	public float radiusX;
	public float radiusY;
	public float radiusZ;

	public float period = 10.0f;

	public int maxCurls = 20;

	List<GameObject> curls = new List<GameObject>();

	// Use this for initialization
	void Start () {

		// The box half-sizes are taken from this object's scale, overriding any values set in the
		// inspector.
		radiusX = transform.localScale.x;
		radiusY = transform.localScale.y;
		radiusZ = transform.localScale.z;
	}
	
	// Update is called once per frame
	void Update () {

		float f = Random.Range (0.0f, 1.0f);
		// A destroyed Unity object compares equal to null, so this removes curls that have already
		// been destroyed.
		curls.RemoveAll (c => c == null);
		
		// The per-frame chance of deltaTime / period gives, on average, one spawn every period
		// seconds.
		if (f < Time.deltaTime/period && curls.Count < maxCurls) {
			
			Vector3 pos = new Vector3 (Random.Range (-radiusX, radiusX),
			                            Random.Range (-radiusY, radiusY), Random.Range (-radiusZ, radiusZ));
			
			Quaternion quat = Quaternion.Euler (0.0f, Random.Range (-20.0f,20.0f), 0.0f);
			
			// Integer Random.Range excludes 4, so this plays windCurl1, windCurl2 or windCurl3.
			string anim = "windCurl" + Random.Range (1, 4);

			GameObject g = Instantiate (windCurl, this.transform.position + pos, this.transform.rotation*quat) as GameObject;
			g.GetComponentInChildren<Animation>().Play (anim);
			g.transform.parent = Utils.GetDynamicTransform ();
			curls.Add (g);
		}
	}
}
