/*
 * Moves a short-lived trail forward while it wiggles sideways and up and down on randomised sine
 * waves. The trail's tint fades from opaque to clear over a random 1–3 second lifetime. When the
 * lifetime runs out, particle emission stops, and the object destroys itself three seconds later.
 */
using UnityEngine;

public class DarkTrail : MonoBehaviour {	
	private Vector3 moveDirection;	
	private float timeToLiveMax = 3.0f;
	private float timeToLive;
	
	private float sinusAmplitudeY = 1;
	private float sinusOffsetY;
	private float sinusFactorY = 4;

	private float sinusAmplitudeX = 1;
	private float sinusOffsetX;
	private float sinusFactorX = 4;
	
	private float sinusSpeedZ;
		
	private TrailRenderer trail;
	
	// Use this for initialization
	void Start () {
		sinusAmplitudeY = Random.Range(0f, 8.0f);
		sinusOffsetY = Random.Range(-Mathf.PI, Mathf.PI);
		sinusFactorY = Random.Range(4.0f, 8.0f);
	
		sinusAmplitudeX = Random.Range(0f, 8.0f);
		sinusOffsetX = Random.Range(-Mathf.PI, Mathf.PI);
		sinusFactorX = Random.Range(4.0f, 8.0f);
		
		sinusSpeedZ = Random.Range(4.0f, 8.0f);
		
		timeToLiveMax = Random.Range(1.0f, 3.0f);
		timeToLive = timeToLiveMax;
		
		trail = GetComponent<TrailRenderer>();
		
		Destroy(gameObject, timeToLiveMax + 3);
	}
	
	void FixedUpdate () {	
		// trail decays
		timeToLive -= Time.deltaTime;
		// Example: with a 2 s lifetime, alpha is 0.5 after 1 s, and it clamps at 0 once the
		// lifetime has passed.
		float alpha = timeToLive / timeToLiveMax;
		alpha = Mathf.Clamp(alpha, 0.0f, 1.0f);
		
		trail.material.SetColor("_TintColor", new Color(1, 1, 1, alpha));
		
		// stop emitting
		if(timeToLive < 0) {
			particleSystem.emissionRate = 0;
		}
		
		// wiggly behaviour
		transform.localPosition += transform.up * Mathf.Sin(Time.time * sinusFactorY + sinusOffsetY) * sinusAmplitudeY * Time.deltaTime;
		transform.localPosition += transform.right * Mathf.Sin(Time.time * sinusFactorX + sinusOffsetX) * sinusAmplitudeX * Time.deltaTime;

		// Forward speed is a random 4–8 units per second along the object's own forward axis.
		transform.localPosition += transform.forward * sinusSpeedZ * Time.deltaTime;
	}
}
