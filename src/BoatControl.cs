/*
 * Moves the boat forward along its own flat heading, turning that heading a tenth of the way
 * toward the camera's flat forward each physics step. Speed eases toward a goal of 0, 15 or 30,
 * set by vertical input and the Jump button. Each step, the child particle systems get emission
 * rates from the input or the current speed.
 */
using UnityEngine;

public class BoatControl : MonoBehaviour {

	private GameObject mainCamera;
	
	private Component[] particleComponents;

	private float currentSpeed;
	private float speedGoal;
	private Vector3 speedDirection = Vector3.zero;

	void Start() {
		mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		particleComponents = GetComponentsInChildren<ParticleSystem>();
	}

	void FixedUpdate () {
		float speed = 15;
		if (Input.GetButton ("Jump")) {
			speed = 30;
		}

		float moveIn = Input.GetAxisRaw("Vertical");
		if (moveIn == 0) {
			speedGoal = 0f;
		} else {
			speedGoal = speed;
		}
		
		Vector3 camF = new Vector3(mainCamera.transform.forward.x, 0, mainCamera.transform.forward.z);
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(camF), 0.1f);
		
		
		Vector3 boatF = new Vector3(transform.forward.x, 0, transform.forward.z);
		boatF.Normalize();
		
		// Speeds up faster than it slows down. From 0 toward 15, the first step adds 1.5, while
		// from 15 toward 0 the first step removes only 0.3.
		if (currentSpeed < speedGoal) {
			currentSpeed += (speedGoal - currentSpeed)*0.1f;
		} else {
			currentSpeed += (speedGoal - currentSpeed)*0.02f;
		}
		speedDirection = boatF * Time.deltaTime * currentSpeed;
		transform.position += speedDirection;

		foreach (ParticleSystem c in particleComponents) {
			if (c.gameObject.name == "wakeParticles") {
				c.emissionRate = Mathf.Abs(moveIn) * 10f + 2f;
			} else {
				c.emissionRate = Mathf.Abs(currentSpeed) * 20f + 60f;
			}
		}
	}
}
