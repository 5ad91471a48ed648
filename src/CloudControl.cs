/*
 * Places one cloud on a circle around a target, level with the cloud's parent, and turns it to
 * face the target with a fixed random roll. The target is the main camera if none is set. Start
 * picks the random speed, angles, size and material, and Update rebuilds the pose every frame.
 */
using UnityEngine;

public class CloudControl : MonoBehaviour {

	public Transform target;
	float ry;
	float rz;

	public float scaleFactor = 1.0f;
	public float speedFactor = 1.0f;

	float speedInit = 0.2f;
	float scaleInit = 1.0f;
	float radius = 4300.0f;

	// Use this for initialization
	void Start () {
		
		speedInit = Random.Range(0.02f, 1.0f);
		radius = 2000.0f;
		ry = Random.Range (0.0f, 360.0f);
		rz = Random.Range (0.0f, 360.0f);
		
		scaleInit = Random.Range (300.0f, 600.0f);

		if (target == null && Camera.main)
			target = Camera.main.transform;

		// Integer Random.Range excludes its upper bound, so this picks clouds2, clouds3 or
		// clouds4.
		string material = "Materials/clouds" + (Random.Range (2, 5).ToString ());
		GetComponentInChildren<MeshRenderer> ().sharedMaterial = Resources.Load (material) as Material;
	}
	
	// Update is called once per frame
	void Update () {

		// While there is no target, Start runs again each frame and picks new random values every
		// time.
		if (!target)
			Start ();
		if (!target)
			return;

		transform.localScale = new Vector3 (scaleInit * scaleFactor, scaleInit * scaleFactor, scaleInit * scaleFactor);

		ry += speedInit*speedFactor * Time.deltaTime;

		transform.rotation = Quaternion.Euler (0.0f, ry, 0.0f);
		// A parent transform is required. The cloud sits radius units behind its own yaw
		// direction, so as ry grows it circles the target.
		transform.position = new Vector3 (target.position.x, transform.parent.position.y, target.position.z) + radius*-transform.forward;
		transform.LookAt (target);

		transform.rotation *= Quaternion.Euler (0.0f, 0.0f, rz);
	}
}
