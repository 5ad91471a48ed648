/*
 * Animates one water splash as a column that rises and falls. It launches at 4 m/s under 9.81 m/s²
 * of gravity, while widening, fading, tipping and drifting forward. The object is destroyed a
 * second after the flight ends.
 */
using UnityEngine;

public class SplashControl : MonoBehaviour {

	GameObject mesh;
	float delay;
	float rotationSpeed;
	float angleX;
	float maxHeight;

	float speed;
	float timeStart;

	public float scale = 1.0f;

	// Use this for initialization
	void Start () {
		float v0 = 4.0f;

		// Peak height is v0² / 2g ≈ 0.815 and flight time is 2·v0 / g ≈ 0.815 s.
		maxHeight = v0 * v0 / (2.0f * 9.81f);
		delay = 2.0f * v0 / 9.81f;

		Destroy (gameObject, delay+1.0f);
		speed = Random.Range (0.0f, 1.0f);
		rotationSpeed = Random.Range(0.0f, 10.0f);

		angleX = Random.Range(0, 20);
		transform.rotation = transform.rotation * Quaternion.Euler (angleX, 0.0f, 0.0f);
		transform.localScale = Vector3.zero;

		mesh = transform.Find ("waterSplash").gameObject;
		mesh.renderer.material.color = new Vector4 (1.0f, 1.0f, 1.0f, 1.0f);

		timeStart = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		float u = (Time.time - timeStart) / delay;

		Color c = mesh.renderer.material.color;
		// The alpha reaches 0 at u ≈ 0.83, before the flight ends.
		c.a = 1.0f - 1.2f*u;
		mesh.renderer.material.color = c;

		transform.rotation *= Quaternion.Euler(rotationSpeed*Time.deltaTime, 0.0f, 0.0f);

		// A parabola in u that is 0 at u = 0 and u = 1 and equals maxHeight at u = 0.5. Past u = 1
		// the height goes negative.
		float height = -u * (u - 1.0f) / (0.25f) * maxHeight;
		float radius = u * maxHeight * 0.75f + 0.1f;

		Vector3 s = new Vector3 (radius, height, 1.0f);

		transform.localScale = s;

		transform.position += transform.forward*speed * Time.deltaTime;
	}

	void OnDestroy()
	{
		Destroy (mesh.renderer.material);
	}
}
