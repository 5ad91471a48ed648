/*
 * Grows, spins and fades a water ripple, which is destroyed after delay seconds.
 */
using UnityEngine;

public class RippleControl : MonoBehaviour {

	public float delay;
	public float scaleSpeed = 1.0f;
	GameObject mesh;
	float rotationSpeed;
	float angle;

	// Use this for initialization
	void Start () {
		Destroy (gameObject, delay);
		rotationSpeed = Random.Range (-60.0f, 60.0f);

		angle = Random.Range(0, 360);
		transform.rotation = Quaternion.Euler(0.0f, angle, 0.0f);
		
		transform.localScale = Vector3.one*0.5f;
		mesh = transform.Find ("waterRipples").gameObject;
		
		// Reading renderer.material creates a per-object material copy. OnDestroy destroys that
		// copy.
		mesh.renderer.material.color = new Vector4 (1.0f, 1.0f, 1.0f, 1.0f);
	}
	
	// Update is called once per frame
	void Update () {
		Color c = mesh.renderer.material.color;
		// The alpha starts at 1 and drops by deltaTime / delay each frame, so it reaches about 0
		// as the object is destroyed.
		c.a -= Time.deltaTime / delay;
		mesh.renderer.material.color = c;

		angle += rotationSpeed*Time.deltaTime;
		transform.rotation = Quaternion.Euler(0.0f, angle, 0.0f);

		transform.localScale += scaleSpeed*Time.deltaTime*Vector3.one;
	}

	void OnDestroy()
	{
		Destroy (mesh.renderer.material);
	}
}
