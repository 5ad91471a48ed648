/*
 * Drives water effects for a moving object. Each FixedUpdate, UpdateCollisions tests for water
 * with a sphere and spawns splash effects on entry. While the object stays in water, it sets
 * ripple, foam and run-splash emission from the movement state passed in through SetParams. The
 * effect instances follow the object's horizontal position at water height, and dripping droplets
 * fade out over dropletDuration seconds after the object was last submerged.
 */
using UnityEngine;

public class WaterContact : MonoBehaviour {

	public float height = 1.6f;
	public float radius = 0.3f;
	public float vOffset = 0.0f;

	public bool enableTeleport = false;

	private Vector3 moveDirection = Vector3.zero;
	private Vector3 waterRef = Vector3.zero;

	private bool isWalking = false;
	private bool isJumping = false;
	private float particleMagnitude = 0.0f;

	private ParticleSystem[] rippleParticleSystems;
	private ParticleSystem[] foamParticleSystems;
	private ParticleSystem[] dropletsParticleSystems;
	private ParticleSystem[] runSplashesParticleSystems;

	public GameObject ripples;
	public GameObject foam;
	public GameObject runSplashes;

	private bool lastWaterContact = false;

	/// <summary>
	/// Starting at 100, well above dropletDuration, means droplets are off until the first
	/// submersion.
	/// </summary>
	private float timeSinceDry = 100.0f;
	private float dropletDuration = 20.0f;

	/// <summary>
	/// The caller supplies the movement state. A magnitude in 0 to 1 scales the emission rates.
	/// </summary>
	public void SetParams(bool walk, bool jump, Vector3 direction, float magnitude)
	{
		isWalking = walk;
		isJumping = jump;
		moveDirection = direction;

		particleMagnitude = magnitude;
	}

	public void ReinitDryTime()
	{
		timeSinceDry = 100.0f;
	}

	/// <summary>
	/// f scales the base rates. With f = 0.7, ripples emit 7 particles per second and foam emits
	/// 70.
	/// </summary>
	void SetWaterParticlesRate(float f){
		if (ripples != null && rippleParticleSystems != null)
		{
			foreach (ParticleSystem particleSystem in rippleParticleSystems){
					particleSystem.emissionRate = 10.0f * f;
			}
		}
		if (foam != null && foamParticleSystems != null)
		{
			foreach (ParticleSystem particleSystem in foamParticleSystems)
				particleSystem.emissionRate = 100.0f * f;
		}
	}

	void SetDropletsRate(float f)
	{
		if (dropletsParticleSystems != null) {
			foreach (ParticleSystem particleSystem in dropletsParticleSystems)
				particleSystem.emissionRate = 20.0f * f;
		}
	}

	void SetRunSplashesRate(float f)
	{
		if (runSplashes && runSplashesParticleSystems != null) {
			foreach (ParticleSystem particleSystem in runSplashesParticleSystems)
				particleSystem.emissionRate = 100.0f * f;
		}
	}

	// Use this for initialization
	void Start () {

		if (ripples != null) {
			// Each prefab field is replaced by its own instance, so from this point on the fields
			// refer to scene objects.
			ripples = Utils.Instantiate (ripples);

			if(enableTeleport)
				TeleportUtils.AddToTeleportList(ripples);
			
			rippleParticleSystems = ripples.GetComponentsInChildren<ParticleSystem>();
		}
		if (foam != null) {			
			foam = Utils.Instantiate (foam);

			if(enableTeleport)
				TeleportUtils.AddToTeleportList(foam);

			foamParticleSystems = foam.GetComponentsInChildren<ParticleSystem>();
		}
		SetWaterParticlesRate (0.0f);
		if (runSplashes != null) {

			runSplashes = Utils.Instantiate (runSplashes, Vector3.zero, Quaternion.identity);
			if(enableTeleport)
				TeleportUtils.AddToTeleportList(runSplashes);

			runSplashesParticleSystems = runSplashes.GetComponentsInChildren<ParticleSystem>();
		}
		SetRunSplashesRate (0.0f);
		
		if (transform.Find ("droplets"))
			dropletsParticleSystems = transform.Find ("droplets").GetComponentsInChildren<ParticleSystem> ();
		SetDropletsRate (0.0f);
		
	}

	void OnDestroy() {
		// The instances are destroyed 10 s later with emission already stopped, so particles
		// already emitted can play out.
		SetWaterParticlesRate (0.0f);
		Destroy (foam, 10.0f);
		Destroy (ripples, 10.0f);
		SetRunSplashesRate (0.0f);
		Destroy (runSplashes, 10.0f);
	}

	void FixedUpdate()
	{
		UpdateCollisions();

		if (ripples)
			ripples.transform.position = new Vector3 (transform.position.x, waterRef.y + 0.01f, transform.position.z);
		if (foam)
			foam.transform.position = new Vector3 (transform.position.x, waterRef.y + 0.01f, transform.position.z);

		if (runSplashes) {
			runSplashes.transform.position = new Vector3 (transform.position.x, waterRef.y + 0.01f, transform.position.z);
		}

		// The droplet rate falls linearly with dry time. Five seconds after submersion it is 1 −
		// 5/20 = 0.75, or 15 per second.
		SetDropletsRate (1.0f-Mathf.Clamp(timeSinceDry/dropletDuration, 0.0f, 1.0f));
		timeSinceDry += Time.deltaTime;
	}

	void UpdateCollisions()
	{
		// The sphere's bottom touches the object's position, raised by vOffset.
		if (Physics.CheckSphere (transform.position + Vector3.up * (radius + vOffset), radius, Utils.waterMask)) {
			Collider[] colliders = Physics.OverlapSphere (transform.position + Vector3.up*(radius + vOffset), radius, Utils.waterMask);

			Collider w = null;
			// If several water colliders overlap, the last one returned is used.
			foreach(Collider c in colliders){
				w = c;
			}

			waterRef = w.transform.position;

			// On the first frame of contact, a splash and a sound appear only if the object is
			// jumping or falling faster than 1. A downward speed below 3 gives the small splash.
			if(!lastWaterContact && (isJumping || moveDirection.y < -1.0f)){
				Vector3 pos = new Vector3 (transform.position.x, w.transform.position.y, transform.position.z);
				
				if(Mathf.Abs (moveDirection.y) < 3.0f)
					Utils.Instantiate(Resources.Load ("Prefabs/Effects/Particles/littleWaterSplashDroplets"), pos, Quaternion.identity);
				else
					Utils.Instantiate(Resources.Load ("Prefabs/Effects/Particles/waterSplashDroplets"), pos, Quaternion.identity);
				Utils.Instantiate(Resources.Load ("Prefabs/Utils/waterSplashSound"), pos, Quaternion.identity);
			}
			else if(lastWaterContact){
				waterRef = w.transform.position;
				
				// Sinking below half the height counts as submerged and restarts the droplet fade.
				if(transform.position.y < w.transform.position.y - 0.5f * height)
					timeSinceDry = 0.0f;
				
				// Ripples and foam show while the object is not jumping or is at least 0.2 ×
				// height under the surface, provided it is less than a full height deep.
				if(!isJumping || transform.position.y <= w.transform.position.y - 0.2f*height){
					if((transform.position.y) > w.transform.position.y - height){
						SetWaterParticlesRate(0.4f+0.6f*particleMagnitude);
					}
					else{
						SetWaterParticlesRate(0.0f);
					}
				}
				else{
					SetWaterParticlesRate (0.0f);
				}
				
				if(isWalking)
					SetRunSplashesRate(particleMagnitude);
				else
					SetRunSplashesRate(0.0f);
			}
			
			// The first frame of contact only sets this flag, so emission rates start updating on
			// the next frame.
			lastWaterContact = true;
		} else {
			SetWaterParticlesRate (0.0f);
			SetRunSplashesRate(0.0f);
			lastWaterContact = false;
		}
	}
}
