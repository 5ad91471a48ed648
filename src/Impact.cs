/*
 * Grows its object steadily and destroys it lifeTime seconds after Start.
 */
using UnityEngine;

public class Impact : MonoBehaviour {

	public float lifeTime = 2.0f;
	public float scaleSpeed = 3.0f;

	// Use this for initialization
	void Start () {
		Destroy (gameObject, lifeTime);
	}

	void FixedUpdate () {
		// In FixedUpdate, Time.deltaTime gives the fixed step, so with the defaults the scale
		// grows by about 6 over 2 seconds.
		float delta = scaleSpeed * Time.deltaTime;
		transform.localScale += new Vector3 (delta, delta, delta);
	}
}
