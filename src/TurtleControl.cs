/*
 * Steers a swimming turtle on the water plane from camera-relative input while the player is in
 * turtle state. Each step it sphere-casts ahead: crates tagged MovingPlatform are smashed and
 * other obstacles stop it. Splashes, camera field of view, volume and the swim/idle animation
 * follow moveDirection. Once goDown is set it stays set, and the turtle sinks and is destroyed
 * below y = -2. The player's turtle spawns wild turtles around itself, while wild ones dive at
 * random or near loading zones.
 */
using UnityEngine;

public class TurtleControl : MonoBehaviour {

	public float radius = 1.5f;
	
	private GameObject mainCamera;
	private GameObject player;
	private MainCharacterControl playerScript;
	private Vector3 moveDirection = Vector3.zero;
	private float smoothOrientSpeed = 0.2f;
	private Animator animator;
	private GameObject trailLeft;
	private GameObject trailRight;
	private bool goDown;


	/// <summary>
	/// The smoothed velocity in units per second, as computed in FixedUpdate.
	/// </summary>
	public Vector3 GetMoveDirection() {
		return moveDirection;
	}

	/// <summary>
	/// Each call creates a new pair of trails; Teleport destroys the old pair before calling this
	/// again.
	/// </summary>
	void CreateTrails() {
		trailLeft = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/waterTrail"));
		trailLeft.transform.parent = transform.Find("turtle/turtleArmature/root/arm1_l/arm2_l/arm3_l/armTrail_l");
		trailLeft.transform.localPosition = Vector3.zero;
		
		trailRight = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/waterTrail"));
		trailRight.transform.parent = transform.Find("turtle/turtleArmature/root/arm1_r/arm2_r/arm3_r/armTrail_r");
		trailRight.transform.localPosition = Vector3.zero;
	}

	void Awake () {
		mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		player = GameObject.FindGameObjectWithTag("Player");
		playerScript = player.GetComponent<MainCharacterControl>();
		animator = GetComponentInChildren<Animator>();
		
		
		CreateTrails();
	}

	/// <summary>
	/// Tests a radius-2 sphere at water level (y = 0) against the turtle move mask; any overlap
	/// makes the point unspawnable.
	/// </summary>
	public static bool IsSpawnable(Vector3 position) {
		return !Physics.CheckSphere(new Vector3(position.x, 0f, position.z), 2f, Utils.turtleMoveMask);
	}

	bool IsNearLevel(Vector3 pos) {
		GameObject[] loadingZones = GameObject.FindGameObjectsWithTag("LoadingZone");
		foreach (GameObject g in loadingZones) {	
			if (LoadingZone.IsInActivationZone(pos, g)) return true;
		}
		return false;
	}
	
	Vector3 GetDirectionFromCamera(float vertical, float horizontal) {
		Vector3 camF = new Vector3(mainCamera.transform.forward.x, 0, mainCamera.transform.forward.z);
		camF.Normalize();
		Vector3 camRight = new Vector3(mainCamera.transform.right.x, 0, mainCamera.transform.right.z);
		camRight.Normalize();
		
		// Diagonal full input gives a length of about 1.41, which is normalized to 1. Smaller
		// stick values keep their partial length.
		Vector3 ret = vertical * camF + horizontal * camRight;				
		if (ret.sqrMagnitude > 1f)
				ret.Normalize();
		
		return ret;
	}
	
	void CharacterSmoothOrient(Vector3 direction) {
		direction.Normalize();
		// Zero input leaves the heading unchanged. Pitch and roll are stripped afterward so the
		// turtle stays upright.
		if (direction.x != 0 || direction.z != 0) {
			Quaternion lookRotation = new Quaternion();
			lookRotation.SetLookRotation(direction);
			transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, smoothOrientSpeed);
		}	
		Vector3 r = transform.rotation.eulerAngles;
		transform.rotation = Quaternion.Euler(	0f, r.y, 0f);
	}

	void ExplodeCrate(GameObject g) {
		Utils.Instantiate("Prefabs/Effects/Particles/turtleWaterSplashDroplets", transform.position, Quaternion.identity);
		// Subtracting the y component puts the plank explosion at water level.
		Utils.Instantiate("Prefabs/Effects/Particles/plankExplosion", transform.position - transform.position.y * Vector3.up, Quaternion.identity);
		Camera.main.GetComponent<MouseCameraControl>().SetBuzz(0.5f * Utils.PowerFromDistanceToCam(30, transform.position), 0.5f);
		Destroy(g);
	}
	

	void FixedUpdate () {
		// A turtle counts as the player's when MainCharacterControl is found on it or its
		// children.
		bool isPlayer = GetComponentInChildren<MainCharacterControl>() != null;
		// goDown latches: leaving turtle state sets it, and nothing in this class clears it.
		if (playerScript.GetState() != MainCharacterControl.State.Turtle || goDown) {
			goDown = true;
		}

//		PLAYER
		

		Vector3 moveIn = GetDirectionFromCamera(Input.GetAxis("Vertical"), Input.GetAxis("Horizontal"));
		if (playerScript.GetState() != MainCharacterControl.State.Turtle) {
			moveIn = Vector3.zero;
		}
				 
		float speed = 15;
		if (Input.GetButton ("Jump") || Input.GetButton("Block")) {
			speed = 40;
		}
		
		// Exponential easing toward the target speed. With deltaTime 0.02, each step covers 6% of
		// the gap, so from 0 toward 40 the first step gives 2.4.
		moveDirection = Vector3.Lerp(moveDirection, speed*moveIn, Time.deltaTime*3);

		CharacterSmoothOrient(moveIn);
		Vector3 pos = new Vector3(transform.position.x, 0f, transform.position.z);

		RaycastHit hit;
		// Casts from water level along the velocity for exactly this step's travel distance, so
		// only obstacles reachable this step count.
		bool isGonnaHit = Physics.SphereCast(pos, radius, moveDirection, out hit, moveDirection.magnitude * Time.deltaTime, Utils.turtleMoveMask);
		if (isGonnaHit) {
			if (hit.collider.tag == "MovingPlatform") {
				ExplodeCrate(hit.collider.gameObject);
				if (isPlayer) {
					Utils.Instantiate(Resources.Load("Prefabs/Items/magnetiteRoot"), player.transform.position, Quaternion.identity);
				}
			} else {
				if (!isPlayer)
				{
					goDown = true;
				}
				// Only a hit above 5 units per second gives the splash, camera shake and echo. Any
				// non-crate hit still stops the turtle.
				if (moveDirection.magnitude > 5) {
					Utils.Instantiate("Prefabs/Effects/Particles/turtleWaterSplashDroplets", transform.position, Quaternion.identity);
					Camera.main.GetComponent<MouseCameraControl>().SetBuzz(Utils.PowerFromDistanceToCam(30, transform.position), 0.5f);
					
					
					GameObject echo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position, Quaternion.identity);
					echo.GetComponent<SoundEcho>().radius = 50f;
				}
				moveDirection = Vector3.zero;
			}
		}
		
		transform.position += moveDirection * Time.deltaTime;
		
		
		if (moveDirection.magnitude > 20) {
			Camera.main.GetComponent<MouseCameraControl>().SetFov(85, 0.1f);
			if (Random.Range(0f, 1f) < Time.deltaTime && !goDown) {
				GameObject p = (GameObject)Instantiate(Resources.Load("Prefabs/Effects/speedTrailParticle"));
				p.transform.parent = transform;
				p.transform.localPosition = new Vector3(Random.Range(-8f, 8f), Random.Range(0f, 8f), Random.Range(-4f, 0f));
			}
		}
		if (moveDirection.magnitude > 20 && Random.Range(0f, 1f) < Time.deltaTime && !goDown) {
			TeleportUtils.AddToTeleportList(Utils.Instantiate("Prefabs/Effects/Particles/turtleWaterSplashDroplets", transform.position, Quaternion.identity));
		}
		if (moveDirection.magnitude > 10 && Random.Range(0f, 1f) < Time.deltaTime && !goDown) {
			TeleportUtils.AddToTeleportList(Utils.Instantiate("Prefabs/Effects/Particles/waterSplashDroplets", transform.position, Quaternion.identity));
		}

		// Requires both real motion and raw input beyond 0.5, so drifting to a stop shows idle.
		bool moving = moveDirection.magnitude > 1 &&
				(Mathf.Abs(Input.GetAxisRaw("Vertical")) > 0.5f || Mathf.Abs(Input.GetAxisRaw("Horizontal")) > 0.5f);

		AnimatorStateInfo nextState = animator.GetNextAnimatorStateInfo(0);
		AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
		if (moving) {
			// Checking both the current and next state avoids restarting a crossfade already in
			// progress. The random normalized time offsets the swim cycle.
			if (!nextState.IsName("turtle_002_swim_1_50") && !state.IsName("turtle_002_swim_1_50")) {
				animator.CrossFade("turtle_002_swim_1_50", 0.1f, -1, Random.Range(0f, 1f));
			}
		} else {
			if (!nextState.IsName("turtle_001_idle_1_100") && !state.IsName("turtle_001_idle_1_100")) {
				animator.CrossFade("turtle_001_idle_1_100", 0.5f);
			}
		}

		if (goDown) {
			transform.position -= 0.5f * Vector3.up * Time.deltaTime;
			// Volume fades with depth: at y = -0.5 the target is 0.5, and it reaches 0 at y = -1.
			float volume = Mathf.Clamp(1 + transform.position.y, 0f, 1f);
			audio.volume = Mathf.Lerp(audio.volume, volume, Time.deltaTime * 1f);
			
			if (transform.position.y < -2){
				Destroy(gameObject);
			}
		} else {
			float volume = Mathf.Clamp(moveDirection.magnitude / 40f, 0.1f, 1f);
			audio.volume = Mathf.Lerp(audio.volume, volume, Time.deltaTime * 2f);
			// Pulls the turtle back toward water level y = 0 while afloat.
			transform.position = Vector3.Lerp(transform.position, pos, Time.deltaTime*2);
		}


		if (isPlayer) {
			// Spawns about once per second on average, only while fewer than five turtles are
			// nearby. Each spawn is 10 to 60 units away in a random direction and five units down,
			// and the new turtle then rises toward the surface.
			if (Random.Range(0f, 1f) < Time.deltaTime && 
				TeleportUtils.GetNearbyTurtleNb() < 5) {
				float dist = Random.Range(10f, 60f);
				float angle = Random.Range(0f, 360f);
				Vector3 p = transform.position + (Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward) * dist;
				p -= 5 * Vector3.up;
				if (IsSpawnable(p) && !IsNearLevel(p)) {
					TeleportUtils.AddToTeleportList(Utils.Instantiate("Prefabs/Animals/turtle", p, Quaternion.identity));
				}
			}
		} else {
			// Wild turtles dive about once every five seconds on average, or at once inside a
			// loading zone's activation area.
			if (Random.Range(0f, 1f) < Time.deltaTime * 0.2f || IsNearLevel(transform.position)) {
				goDown = true;
			}
		}

		// Effects strength is twice the input length, zeroed when not moving.
		float fastForEffects = moveIn.magnitude * 2;
		if (!moving) fastForEffects = 0f;
		GetComponent<WaterContact>().SetParams(moveIn.magnitude>0.1f, false, moveDirection, fastForEffects);
	}

	public void Teleport(Vector3 v) {
		Destroy(trailLeft);
		Destroy(trailRight);
		transform.position += v;
		CreateTrails();
	}
}
