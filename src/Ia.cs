/*
 * Drives one computer-controlled character as a state machine: FixedUpdate first refreshes how
 * long the player has been visible or hidden, then calls the handler for the current state, and
 * each handler switches state through a Set...State method. Every Set...State method resets the
 * animator flags through InitState, and most of them queue a route request on the Seeker, whose
 * callback onPathComplete stores the route that Normal, Track and Wonder then walk point by point.
 * Weapons are drawn and put away by a handshake with animator parameters in GetWeapon, and are
 * shown or hidden by scaling their objects. Start must run first, because it caches the animator,
 * seeker, line renderer and player, builds the weapons and places the character on its route.
 * Outside code reaches it through SetDamage, SetWonderState, SetTrackState and the Seen, IsKO and
 * IsAlerted queries.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

public class Ia : MonoBehaviour
{
	/// <summary>
	/// The order matters: the handlers in FixedUpdate and the IsKO and IsAlerted tests compare
	/// these values directly.
	/// </summary>
	public enum State { Normal = 0, Shoot, Track, Wonder, Sleep, Fight, Attack, MegaAttack, Stunned, Float, Block };
	/// <summary>
	/// Max only sizes the per-weapon arrays. None is the slot that holds the bare-hand object.
	/// </summary>
	public enum WeaponType { None = 0, Anchor, Cimetar, Max };

	/// <summary>
	/// A lookout has unlimited ammo (set to -1 in Start), sees 1.5 times as far, and counts the
	/// player as seen only when it also has a clear shot.
	/// </summary>
	public bool lookOut = false;
	public State initState = State.Normal;
	/// <summary>
	/// Real seconds spent in the last FixedUpdate, written at the end of each call.
	/// </summary>
	public float fixedUpdateTime = 0;
	
	public float lifeMax = 5.0f;
	public int ammo = 10;
	
	float height = 2;
	
	/// <summary>
	/// Base time, in seconds, the player must stay visible at full visibility distance before
	/// tracking starts. Normal scales it by distance.
	/// </summary>
	float seenDelay = 2;
	float meleeDistance = 2;
	public float visibilityDistance = 30;
	float radius = 0.6f;
	
	/// <summary>
	/// Search radius that InitPaths uses to find a nearby object tagged "Path" when none is
	/// assigned.
	/// </summary>
	float normalPathMaxDistance = 5;
	float normalSpeed = 1;
	float trackSpeed = 5;
	/// <summary>
	/// Wonder picks new search points while trackedTimes is below this value. Reaching it sends the
	/// character back to Normal.
	/// </summary>
	int trackMaxTimes = 2;
	float trackMaxDelay = 20;
	float stunnedVerticalSpeed = 3;
	private bool isGrounded;
	private Vector3 lastPos;
	float wonderMaxDelay = 10;
	float wonderRadius = 10;
	float wonderWaitDelay = 4;
	float attackPeriod = 2;
	
	/// <summary>
	/// CheckReinit respawns the character only when the player is farther than visibilityDistance
	/// times this value, for example 30 * 8 = 240 units.
	/// </summary>
	float reinitDistanceCoeff = 8;
	private Vector3 lastImpact;
	
	[HideInInspector]
	public bool keepCalm = false;
	/// <summary>
	/// Weapon muzzle positions in the character's local space. InitWeapons sets every entry to the
	/// same point.
	/// </summary>
	Vector3[] weaponShootOffset = new Vector3[(int)WeaponType.Max];
	float horizontalFov = 0.86f;
	float verticalFov = 0.86f;
	/// <summary>
	/// Objects shown in the hand, indexed by WeaponType. The None entry is the bare-hand object and
	/// is visible whenever no real weapon is drawn.
	/// </summary>
	GameObject[] heldWeapon = new GameObject[(int)WeaponType.Max];
	/// <summary>
	/// Objects shown on the back while the matching held weapon is hidden. Only the Anchor entry is
	/// ever filled.
	/// </summary>
	GameObject[] hungWeapon = new GameObject[(int)WeaponType.Max];
	
	/// <summary>
	/// Id of the last hit applied, so one weapon swing that reports several contacts does damage
	/// once. It starts at -10 so that an ordinary first id is accepted.
	/// </summary>
	int lastHitNumber = -10;
	
	public WeaponType rangePref = WeaponType.Anchor;
	public WeaponType meleePref = WeaponType.Anchor;
	/// <summary>
	/// Changes only inside GetWeapon when the animator reaches the draw or put-away moment, so it
	/// can lag the requested weapon by several frames.
	/// </summary>
	WeaponType selectedWeapon;
	
	float nextWayPointDistance = 0.1f;
	
	public Texture2D attackIcon = null;
	
	float trackingComputePathPeriod = 0.5f;
	
	/// <summary>
	/// Counts transitions from not seen to seen, not frames.
	/// </summary>
	int nbTimesSeen = 0;
	/// <summary>
	/// timeSeen and timeNotSeen are reset against each other in FixedUpdate, so at most one of them
	/// is non-zero after an update.
	/// </summary>
	float timeSeen = 0;
	/// <summary>
	/// Wonder and Track overwrite this value to drive their timeouts, and keepCalm sets it to 100.
	/// </summary>
	float timeNotSeen = 0;
	bool seen = false;
	private bool lastSeen = false;
	State state = State.Normal;
	float life;
	private int trackedTimes = 0;
	/// <summary>
	/// Frame slot (0 to 59) on which Normal scans its surroundings, so that many characters do not
	/// all scan on the same frame.
	/// </summary>
	private int randomFrameOffset = 0;

	Vector3 floatingRef;
	Vector3 wonderPosition = Vector3.zero;
	
	/// <summary>
	/// Names of knocked-out characters already reacted to, so each body triggers Wonder only once.
	/// </summary>
	Dictionary<string, string> alreadySeen = null;

	// for paths

	Vector3 positionInit;
	Quaternion rotationInit;
	
	public GameObject path;
	/// <summary>
	/// Waypoints of the patrol route. Because the list comes from GetComponentsInChildren, index 0
	/// is the route's root object itself.
	/// </summary>
	Transform[] transforms;
	/// <summary>
	/// Current waypoint in transforms. Normal advances it modulo size, so the patrol loops.
	/// </summary>
	int index = 0;
	int size;
	bool navOK = false;
	float timeMoveOK = 0;
	GameObject player; 
	CharacterController controller;
	Animator animator;
	Seeker seeker;
	Path currentPath;
	int currentPathPoint = 0;
	/// <summary>
	/// Set only when a route request succeeds. Track uses it to limit how often it asks for a new
	/// route.
	/// </summary>
	float currentPathFoundTime;
	Transform head;
	LineRenderer lineRenderer;
	
	WaterContact waterContact = null;
	
	/// <summary>
	/// Seeker callback. It starts at point 1 because point 0 of vectorPath is the start position
	/// the character already stands on. A failed request leaves currentPath null, and every walker
	/// treats that as standing still.
	/// </summary>
	void onPathComplete (Path p) {
		if (p.error == true) {
			currentPath = null;
			Debug.Log ("Path Finding Error : " + p.errorLog);
		} else {
			currentPath = p;
			currentPathFoundTime = Time.time;
		}
		currentPathPoint = 1;
	}

	/// <summary>
	/// When the Seeker is still busy with an earlier request, this new one is dropped rather than
	/// queued, so callers may keep following an older route.
	/// </summary>
	void ComputePath(Vector3 start, Vector3 end) {
		if (seeker.IsDone()) {
			seeker.StartPath (start, end, onPathComplete);
		}
	}
				
	public bool Seen() {
		return seen;
	}
	public int NbTimesSeen() {
		return nbTimesSeen;
	}
	
	public void SetDamage(float d, Vector3 speed){
		SetDamage(d, speed, -1, string.Empty);
	}

	/// <summary>
	/// A hit id of -1 always applies. Any other id applies only if it differs from the previous
	/// one. While the block animation flag is set, the hit only stuns (with the block flag) and
	/// costs no life.
	/// </summary>
	public void SetDamage(float d, Vector3 speed, int hit, string origin) {
		if (hit != lastHitNumber || hit == -1) {
			lastHitNumber = hit;
			
			Camera.main.GetComponent<MouseCameraControl>().SetBuzz(Utils.PowerFromDistanceToCam(30, transform.position)*0.1f, 0.5f); // for now, the acceleration is the strength
			
			GameObject echo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position + Vector3.up, Quaternion.identity);
			echo.GetComponent<SoundEcho>().radius = 5;

			Utils.Instantiate("Prefabs/Effects/Particles/hitBurst", transform.position+Vector3.up, Quaternion.identity);

			if (animator.GetBool("IsBlocking")){
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/clingParticles"),
								  transform.position + Vector3.up,
								  Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Sounds/woodSound"),
								  transform.position + Vector3.up,
								  Quaternion.identity);
				SetStunnedState(speed, true);
				return;
			}
			
			Debug.Log("damage speed "+speed);
			Debug.Log("damage force "+d);
			life -= d;
			// The last point of life sends the character to Sleep with the hit's speed. Any
			// smaller hit only stuns it.
			if (life <= 0)
				SetSleepState(speed);
			else
				SetStunnedState(speed);
				
			if (origin.Contains("boRoot")){
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/hitSmoke"),
								  transform.position + Vector3.up,
								  Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Utils/megaHitSound"),
								  transform.position + Vector3.up,
								  Quaternion.identity);
			}
		}
	}
	
	public State GetState() {
		return state;
	}
	
	/// <summary>
	/// Clears every animation flag that the states share and drops the current route, so each
	/// Set...State method starts from a neutral pose. IsFloating is not cleared here.
	/// </summary>
	void InitState() {
		animator.SetBool("IsWalking", false);
		animator.SetBool("IsRunning", false);
		animator.SetBool("IsStunned", false);
		animator.SetBool("IsShooting", false);
		animator.SetBool("IsFalling", false);
		animator.SetInteger("AttackNumber", 0);
		animator.SetBool("IsBlocking", false);
		currentPath = null;
		rigidbody.drag = 0;
		GetComponent<Speaker>().localOffset = height * Vector3.up;
	}
	
	void SetNormalState() {
		state = State.Normal;
		InitState();
		// Resumes the patrol toward the current waypoint. When the route has a single point this
		// is where the character stands still.
		ComputePath(transform.position, transforms[index].position);
	}
	void SetShootState() {
		state = State.Shoot;
		InitState();
		lineRenderer.enabled = false;
	}
	public void SetWonderState(Vector3 position) {
		// A sleeping or floating character ignores investigation requests.
		if (IsKO(state))
			return;
		if (state == State.Normal)
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateWonder"+Random.Range(0, 3)), new Color(1, 0.5f, 0));
		state = State.Wonder;
		InitState();
		lineRenderer.enabled = false;
		Vector2 rand = Random.insideUnitCircle;
		// Adds up to one unit of horizontal scatter around the target so that several characters
		// sent to the same spot do not stack.
		wonderPosition = position + new Vector3(rand.x, 0, rand.y);
		trackedTimes = 0;
		timeNotSeen = 0;
		ComputePath(transform.position, wonderPosition);
		Debug.Log("Set Wonder");
	}
	public void SetTrackState() {
		// Re-entering Track is a no-op, so repeated calls do not reset trackedTimes or timeNotSeen
		// while a chase is running.
		if (IsKO(state) || state == Ia.State.Track)
			return;
		if (state == Ia.State.Normal || state == Ia.State.Wonder)
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateTrack"+Random.Range(0, 3)), Color.red);
		state = State.Track;
		InitState();
		// Clears any pending weapon draw or put-away request, so GetWeapon in Track issues a fresh
		// one.
		animator.SetInteger("GetWeaponNb", 0);
		animator.SetInteger("GetBackWeaponNb", 0);
		trackedTimes = 0;
		timeNotSeen = 0;
		lineRenderer.enabled = false;
		Debug.Log("Set Tracking State");
		ComputePath(transform.position, player.transform.position);
	}
	public void SetFightState() {
		state = State.Fight;
		InitState();
		lineRenderer.enabled = false;
		Move(Vector3.zero, 0);
		Debug.Log("Set Fight State");
	}
	public void SetBlockState(){
		state = State.Block;
		InitState();
		animator.SetBool("IsBlocking", true);
		Move(Vector3.zero, 0);
		lineRenderer.enabled = false;
	}
	public void SetAttackState() {
		state = State.Attack;
		Debug.Log("IA Attack");
		InitState();
		// InitState has just reset AttackNumber to 0, so this sets it to 1.
		animator.SetInteger("AttackNumber", animator.GetInteger("AttackNumber")+1);
		lineRenderer.enabled = false;
		Weapon weapon = heldWeapon[(int)selectedWeapon].GetComponent<Weapon>();
		// A new hit number makes the next contact of this weapon count as a new hit.
		if (weapon)
			weapon.hitNumber++;
	}

	public void SetMegaAttackState() {
		state = State.MegaAttack;
	}
	
	public void SetStunnedState(Vector3 impactSpeed) {
		SetStunnedState(impactSpeed, false);	
	}
	
	/// <summary>
	/// With block set, the character plays the block reaction instead of the stun one and says
	/// nothing. Either way it is knocked back with the impact's horizontal speed and a fixed upward
	/// speed of 3, and Stunned waits for landing.
	/// </summary>
	public void SetStunnedState(Vector3 impactSpeed, bool block) {
		State old = state;
		Debug.Log("old "+old);
		state = State.Stunned;
		InitState();
		animator.SetBool("IsStunned", !block);
		animator.SetBool("IsBlocking", block);
		lineRenderer.enabled = false;
		lastImpact = impactSpeed;
		rigidbody.velocity = new Vector3(impactSpeed.x, stunnedVerticalSpeed, impactSpeed.z);
		if (!block)
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateOuch"+Random.Range(0, 3)), Color.red);
	}
	public void SetSleepState(Vector3 impactSpeed) {
		state = State.Sleep;
		InitState();
		animator.SetBool("IsFalling", true);
		GetComponent<Speaker>().localOffset = new Vector3(0, 1, -1.2f);
		lineRenderer.enabled = false;
		lastImpact = impactSpeed;
		rigidbody.velocity = new Vector3(impactSpeed.x, stunnedVerticalSpeed, impactSpeed.z);
		// Shrinks the capsule to a lying-down size so the body rests low on the ground.
		CapsuleCollider col = collider as CapsuleCollider;
		col.radius = 0.3f;
		col.height = 0.6f;
		col.center = Vector3.up*0.3f;
		
		life = 0;
		
		GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateSleep"), Color.black);
		
		Debug.Log("dodooooo! "+ rigidbody.velocity);
	}
	
	public void SetFloatState(Vector3 reference) {
		// OnTriggerStay calls this on every physics step while the character is in water, so the
		// guard keeps the setup from running again.
		if (state == State.Float)
			return;
		
		state = State.Float;
		InitState();
		animator.SetBool("IsFloating", true);
		GetComponent<Speaker>().localOffset = new Vector3(0, 1, -1.2f);
		life = 0;
		// High drag damps the buoyancy force in Float so the body settles at the surface instead
		// of bobbing.
		rigidbody.drag = 5;
		
		CapsuleCollider col = collider as CapsuleCollider;
		col.radius = 0.3f;
		col.height = 0.6f;
		col.center = Vector3.up*0.3f;
		
		lineRenderer.enabled = false;		
		floatingRef = reference;
		HideAllHeldWeapons();
		Debug.Log("Set Floating");
	}
	
	/// <summary>
	/// A drawn weapon replaces both its copy on the back and the bare hand. Drawing None only shows
	/// the bare hand.
	/// </summary>
	void ShowHeldWeapon(WeaponType w) {
		if (heldWeapon[(int)w]) {
			heldWeapon[(int)w].transform.localScale = Vector3.one;
			heldWeapon[(int)w].GetComponent<Weapon>().selected = true;
		}
		
		if (hungWeapon[(int)w])
			hungWeapon[(int)w].transform.localScale = Vector3.zero;

		if (w != WeaponType.None && heldWeapon[(int)WeaponType.None]) {
			heldWeapon[(int)WeaponType.None].transform.localScale = Vector3.zero;
			heldWeapon[(int)WeaponType.None].GetComponent<Weapon>().selected = false;
		}
	}
	/// <summary>
	/// Hiding a weapon puts its back copy in view again and always brings the bare hand back. For
	/// None this hides the hand and then shows it again, so the hand stays visible.
	/// </summary>
	void HideHeldWeapon(WeaponType w) {
		if (heldWeapon[(int)w]) {
			heldWeapon[(int)w].transform.localScale = Vector3.zero;
			heldWeapon[(int)w].GetComponent<Weapon>().selected = false;
		}
		if (hungWeapon[(int)w])
			hungWeapon[(int)w].transform.localScale = Vector3.one;

		if (heldWeapon[(int)WeaponType.None]) {
			heldWeapon[(int)WeaponType.None].transform.localScale = Vector3.one;
			heldWeapon[(int)WeaponType.None].GetComponent<Weapon>().selected = true;
		}
	}
	void HideAllHeldWeapons() {
		for (int i=0; i<(int)WeaponType.Max; i++)
			HideHeldWeapon((WeaponType)i);
	}
	
	/// <summary>
	/// Runs over several frames. It first asks the animator to put away a different weapon that is
	/// still held, then asks for w to be drawn. The actual swap happens when the animator's
	/// GetWeapon curve goes positive (draw) or negative (put away). For example, with Anchor held
	/// and None wanted, it returns false until the curve goes negative, then hides the anchor and
	/// returns true.
	/// </summary>
	bool GetWeapon(WeaponType w) {
		if (selectedWeapon != w && selectedWeapon != WeaponType.None)
			animator.SetInteger("GetBackWeaponNb", (int)selectedWeapon);
		
		else if (selectedWeapon != w)
			animator.SetInteger("GetWeaponNb", (int)w);

		if (animator.GetFloat("GetWeapon") > 0 && animator.GetInteger("GetWeaponNb") != 0) {
			selectedWeapon = (WeaponType)animator.GetInteger("GetWeaponNb");
			ShowHeldWeapon(selectedWeapon);
			animator.SetInteger("GetWeaponNb", 0);
		}
		else if (animator.GetFloat("GetWeapon") < 0) {
			HideHeldWeapon(selectedWeapon);
			animator.SetInteger("GetBackWeaponNb", 0);
			selectedWeapon = WeaponType.None;
		}
		return (selectedWeapon == w);
	}
	/// <summary>
	/// The anchor is built only when one of the preferences asks for it. The bare hand is always
	/// built and shown at the end.
	/// </summary>
	void InitWeapons() {
		Transform back = transform.Find("pirate/Armature/root/spine1/spine2/spine3/backWeapon");
		Transform hand = transform.Find("pirate/Armature/root/spine1/spine2/spine3/shoulder_r/upperArm_r/lowerArm_r/hand_r/handWeapon");
		if (rangePref == WeaponType.Anchor || meleePref == WeaponType.Anchor) {

			hungWeapon[(int)WeaponType.Anchor] = Utils.Instantiate(Resources.Load("Prefabs/Items/anchorRoot"));
			hungWeapon[(int)WeaponType.Anchor].transform.parent = back;
			hungWeapon[(int)WeaponType.Anchor].transform.localRotation = Quaternion.Euler(0, 90, 90);
			hungWeapon[(int)WeaponType.Anchor].transform.localPosition = Vector3.zero;
			// The back copy is decoration only, so its collider is removed.
			DestroyObject(hungWeapon[(int)WeaponType.Anchor].collider);
			
			heldWeapon[(int)WeaponType.Anchor] = Utils.Instantiate(Resources.Load("Prefabs/Items/anchorRoot"));
			heldWeapon[(int)WeaponType.Anchor].transform.parent = hand;
			heldWeapon[(int)WeaponType.Anchor].transform.localPosition = new Vector3(0, 0, 0);
			heldWeapon[(int)WeaponType.Anchor].transform.localRotation = Quaternion.Euler(0, 90, 90);
			// Scale zero hides the held copy until ShowHeldWeapon draws it.
			heldWeapon[(int)WeaponType.Anchor].transform.localScale = Vector3.zero;

		}
		heldWeapon[(int)WeaponType.None] = Utils.Instantiate(Resources.Load("Prefabs/Items/fistRoot"));
		heldWeapon[(int)WeaponType.None].transform.parent = hand;
		heldWeapon[(int)WeaponType.None].transform.localPosition = new Vector3(-0.25f, 0, 0);
		heldWeapon[(int)WeaponType.None].transform.localEulerAngles = Vector3.zero;
		heldWeapon[(int)WeaponType.None].transform.localScale = Vector3.one;
		
		for (int i=0;i<(int)WeaponType.Max;i++)
			weaponShootOffset[i] = new Vector3(0, 1.2f, 1);
		selectedWeapon = WeaponType.None;
		ShowHeldWeapon(WeaponType.None);
	}

	/// <summary>
	/// Uses the assigned route, or else the nearest object tagged "Path" within
	/// normalPathMaxDistance. If nothing is found, a one-point route is created at the spawn
	/// position.
	/// </summary>
	void InitPaths() {
		index = 0;
		
		seeker = GetComponent<Seeker>();

		// we find the closest path if no path is set
		if (!path) {
			// We look for a collider "Path"
	        Collider[] hitColliders = Physics.OverlapSphere(transform.position, normalPathMaxDistance);
	        GameObject potentialPath = null;
			// Starting at the squared search radius means only colliders strictly inside the
			// sphere can be chosen. Comparing squared distances avoids square roots.
			float closest = normalPathMaxDistance*normalPathMaxDistance; // sqrMagnitude == magnitude*magnitude
			Vector3 p = transform.position;
	        foreach (Collider c in hitColliders) {
				if (c.tag == "Path") {
					Vector3 temp = c.transform.position - p;
					float sqrDistance = temp.sqrMagnitude;
					if (sqrDistance < closest) {
						potentialPath = c.gameObject;
						closest = sqrDistance;
					}
				}
	        }
			// From the path collider, we reach it, through the parent to the path node which has a name, belongs to a Transform tree. 
			// We then look for the index of the gameObject attached to the collider ; this index will draw this ia to follow a path forward or backward (as a bonus! ;))
			if (potentialPath) {
				// A node whose parent is also tagged "Path" belongs to a larger route, so the
				// parent becomes the route and the node's position in it becomes the starting
				// index.
				if (potentialPath.transform.parent != null && potentialPath.transform.parent.tag == "Path")
					path = potentialPath.transform.parent.gameObject;
				else
					path = potentialPath;
					
				// A local list used only to find the starting index. The field of the same name is
				// filled below.
				Transform[] transforms = path.GetComponentsInChildren<Transform>();
				int childIndex = 0;
				foreach (Transform t in transforms) {
					if (t.gameObject == potentialPath.gameObject)
						index = childIndex;
					childIndex++;
				}
			}
		}
		
		if (path) {
			transforms = path.GetComponentsInChildren<Transform>();
			size = transforms.Length;
			// The character is moved onto its starting waypoint. positionInit, recorded earlier in
			// Start, keeps the original spawn point for respawns.
			transform.position = transforms[index].position;
		}
		else { // The ia still need a path to follow, so we create it if it cannot be found automatically
			GameObject round = Utils.Instantiate (Resources.Load("Prefabs/Utils/path"), transform.position, transform.rotation);
			transforms = new Transform[1];
			transforms[0] = round.transform;
			size = transforms.Length;
			index = 0;
		}
	}
	
	/// <summary>
	/// The call order matters: InitPaths sets the seeker and route that SetNormalState uses. An
	/// initState other than Normal or Sleep leaves the state at Normal with no route requested.
	/// </summary>
	void Start () {
		transform.position += Vector3.up*0.1f;

		positionInit = transform.position;
		rotationInit = transform.rotation;
		
		if (!player)
			player = GameObject.FindGameObjectWithTag("Player");
		
		lineRenderer = gameObject.AddComponent<LineRenderer>();
		lineRenderer.material = (Material) Resources.Load("Materials/sightLine");
		
		alreadySeen =  new Dictionary<string, string>();

		height = 2;
		radius = 0.6f;
		rigidbody.freezeRotation = true;

		animator = (Animator) GetComponentInChildren(typeof(Animator));
		head = transform.Find("pirate/Armature/root/spine1/spine2/spine3/neck/head");
		waterContact = GetComponent<WaterContact>();
		
		randomFrameOffset = Random.Range(0, 60);
		
		life = lifeMax;
		InitWeapons();
		InitPaths();
		
		if (initState == State.Normal) {
			SetNormalState();
		}
		else if (initState == State.Sleep) {
			SetSleepState(Vector3.zero);
		}
		if (lookOut) {
			// A negative ammo value is never decremented and always passes the ammo != 0 tests, so
			// a lookout never runs out. For example, visibilityDistance goes from 30 to 45.
			ammo = -1;
			visibilityDistance *= 1.5f;
		}
		
	}
	
	/// <summary>
	/// The code counts the negative head.forward as the viewing direction. The offset of 3 units
	/// along that axis widens the cone. For example, a target 1 unit back and 1 unit up gives (-4,
	/// 1)/sqrt(17), an up component of 0.24, which is below 0.86, so the target is seen.
	/// </summary>
	bool IsInFieldOfView(Vector3 pos) {
		Vector3 dirToPos = pos - head.position;
		Vector3 planeDirToPos = dirToPos - head.forward*3;
		planeDirToPos.Normalize();
		bool isInFieldOfView = Mathf.Abs(Vector3.Dot(planeDirToPos, head.up)) < horizontalFov && 
							   Mathf.Abs(Vector3.Dot(planeDirToPos, head.right)) < verticalFov &&
							   Vector3.Dot(dirToPos, head.forward) < 0;
		return isInFieldOfView;
	}
	
	/// <summary>
	/// Casts from the weapon muzzle toward a point at 90% of the player's controller height,
	/// limited to the held weapon's range. It succeeds only if the first thing hit belongs to the
	/// player.
	/// </summary>
	bool IsPlayerShootable(int weapon) {
		Vector3 playerCenterOffset = player.GetComponent<CharacterController>().height * Vector3.up * 0.9f;
		Vector3 playerPosition = player.transform.position + playerCenterOffset;
		
		Vector3 iaPosition = transform.TransformPoint(weaponShootOffset[weapon]);
		Vector3 direction = playerPosition - iaPosition;
		direction.Normalize();
		RaycastHit hit;
		float range = heldWeapon[weapon].GetComponent<Weapon>().range;
		bool rayCast = Physics.Raycast(iaPosition, direction, out hit, range, Utils.iaShootMask);
		if (rayCast) {
			Debug.DrawLine(hit.point, hit.point + 10*hit.normal, Color.magenta, 2);
		}
		return (rayCast && Utils.GetPlayer(hit.collider.gameObject));
	}
	
	/// <summary>
	/// The ray runs from just under the top of this character's collider toward the player's upper
	/// body. The first hit must be the player and must also lie inside the field of view.
	/// </summary>
	bool IsPlayerVisible() {
		RaycastHit hitInfo;
		
		// These computations could be done only once (an optimization?)
		Vector3 iaHeight = transform.collider.bounds.center + Vector3.up * (transform.collider.bounds.extents.y - 0.1f);
		Vector3 playerMiddle = player.transform.collider.bounds.center + Vector3.up * (player.transform.collider.bounds.extents.y * 0.5f); // no idea, but it more or less works ; the IA is a little blind, but that does not matter much
		
		Debug.DrawLine(iaHeight, playerMiddle, Color.red);
		
		Vector3 direction = playerMiddle - iaHeight;
		bool isVisible;
		bool rayCast = Physics.Raycast(iaHeight, direction, out hitInfo, visibilityDistance, Utils.iaPlayerVisibilityMask);
		if (rayCast) {
			isVisible = Utils.GetPlayer(hitInfo.collider.gameObject);
			isVisible &= IsInFieldOfView(playerMiddle);
			return isVisible;
		}
		return false;
	}
	
	bool IsPlayerTooNear() {
		float minDistance = meleeDistance;
		// While patrolling, the player must come closer (1.5 instead of meleeDistance) before a
		// fight starts.
		if (state == State.Normal)
			minDistance = 1.5f;
		return Vector3.Distance(transform.position, player.transform.position) < minDistance;
	}
	
	public bool IsKO() {
		return IsKO(state);
	}

	public bool IsAlerted() {
		return IsAlerted(state);
	}

	bool IsKO(State state) {
		return state == State.Sleep || state == State.Float;
	}
	
	/// <summary>
	/// Wonder and Normal are not alerted states, so characters in them do not pull others into
	/// Track.
	/// </summary>
	bool IsAlerted(State state) {
		return state == State.Track || state == State.Shoot || state == State.Stunned || state == State.Fight || state == State.Block || state == State.Attack || state == State.MegaAttack;
	}
	
	/// <summary>
	/// Reports the first visible character that is alerted, or that is knocked out and has not been
	/// reported before. When this returns true, goState holds that character's state. The caller is
	/// in Normal, so its own collider is skipped by the state test.
	/// </summary>
	bool CheckSurroundings(out GameObject go, out State goState) {
		go = null;
		goState = State.Normal;
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, visibilityDistance, Utils.iaCheckSurroundingsDetectMask);
		
		Vector3 iaHeight = transform.collider.bounds.center + Vector3.up * (transform.collider.bounds.extents.y - 0.1f);
		
        foreach (Collider c in hitColliders) {
			// Reads the Ia component of every collider the detect mask returns.
			Ia iaScript = c.GetComponent<Ia>();
			goState = iaScript.GetState();
			if (IsKO(goState) || IsAlerted(goState)) {
				Vector3 itMiddle = c.bounds.center;
				Vector3 direction = itMiddle - iaHeight;
				RaycastHit hitInfo;
				bool rayCast = Physics.Raycast(iaHeight, direction, out hitInfo, visibilityDistance, Utils.iaCheckSurroundingsVisibilityMask);
				if (rayCast && hitInfo.collider == c && IsInFieldOfView(itMiddle)) {
					if (IsKO(goState) && !alreadySeen.ContainsKey(Utils.GetFullName(c.gameObject))) {
						go = c.gameObject;
						alreadySeen.Add(Utils.GetFullName(c.gameObject), "seen");
						return true;
					}
					else if (IsAlerted(goState)) {
						go = c.gameObject;
						return true;
					}
				}
			}
        }
		return false;
	}
	

	/// <summary>
	/// Turns halfway toward the horizontal direction on each call. Nearly vertical or zero
	/// directions are ignored to avoid an undefined LookRotation.
	/// </summary>
	void SmoothOrient(Vector3 direction) {
		direction = new Vector3(direction.x, 0, direction.z);
		if (direction.magnitude > 0.01f) {
			Quaternion rot = Quaternion.LookRotation(direction);
			rigidbody.MoveRotation(Quaternion.Slerp (transform.rotation, rot, 0.5f));
		}
	}
	
	bool IsNear(Vector3 point) {
		return IsNear(point, nextWayPointDistance);
	}
	
	/// <summary>
	/// Besides the horizontal radius, the point must lie within 2 units of height, so a waypoint on
	/// another floor is not counted as reached.
	/// </summary>
	bool IsNear(Vector3 point, float radius) {
		Vector3 temp = transform.position - point;
		return (new Vector3(temp.x, 0, temp.z).magnitude < radius && Mathf.Abs(temp.y) < 2);
	}
	bool IsNearXZ(Vector3 point) {
		return IsNearXZ(point, nextWayPointDistance);
	}

	bool IsNearXZ(Vector3 point, float radius) {
		Vector3 temp = transform.position - point;
		temp = new Vector3(temp.x, 0, temp.z);
		return (temp.magnitude < radius);
	}
	
	// returns true if moving, false if not.
	bool Move(Vector3 dir, float speed){
		Vector3 dirFlat = new Vector3(dir.x, 0, dir.z);
		dirFlat = dirFlat.normalized*speed;
		// Only horizontal velocity is set, so gravity and knockback keep acting on the vertical
		// axis.
		rigidbody.velocity = new Vector3(dirFlat.x, rigidbody.velocity.y, dirFlat.z);
		if (dirFlat.magnitude > 0) {
			Quaternion rot = Quaternion.LookRotation(dirFlat);
			transform.rotation = Quaternion.Slerp (transform.rotation, rot, 5 * Time.deltaTime);
		}
		
		bool moved = (transform.position - lastPos).magnitude > 0.1f * speed * Time.deltaTime;
		lastPos = transform.position;
		return moved;
	}
	
	/// <summary>
	/// Respawns a fresh character at its spawn pose once the player is far away and both the body
	/// and the spawn point are behind the main camera, so the swap happens out of view.
	/// </summary>
	void CheckReinit() {
		if (Vector3.Distance(transform.position, player.transform.position) > visibilityDistance*reinitDistanceCoeff && 
			Vector3.Dot(Camera.main.transform.forward, transform.position - Camera.main.transform.position) < 0 &&
			Vector3.Dot(Camera.main.transform.forward, positionInit - Camera.main.transform.position) < 0) {
				Instantiate(Resources.Load ("Prefabs/Characters/Pirate/pirate"), positionInit, rotationInit);
				Destroy (this.gameObject);
		}
	}
	
	void Normal() {
		// Puts any drawn weapon away first. While it is still held, the character stands and faces
		// the waypoint instead of walking.
		GetWeapon(WeaponType.None);
		if ((size == 1 && IsNear(transforms[index].position)) || selectedWeapon != WeaponType.None) {
			SmoothOrient(transforms[index].forward);
				animator.SetBool("IsWalking", false);
		}
		else {
			if (currentPath == null) {
				animator.SetBool("IsWalking", false);
			}
			else if (currentPathPoint < currentPath.vectorPath.Count) {
				if (Move(currentPath.vectorPath[currentPathPoint] - transform.position, normalSpeed)) 
					animator.SetBool("IsWalking", true);
				else
					animator.SetBool("IsWalking", false);
					
				if (IsNearXZ(currentPath.vectorPath[currentPathPoint])) {
					currentPathPoint++;
					// When the last route point is reached, the patrol moves to the next waypoint
					// (wrapping to 0) and asks for a route to it.
					if (currentPathPoint >= currentPath.vectorPath.Count) { // next node 
						Debug.Log(name+" - Next WayPoint "+(currentPathPoint));
						index = (index + 1) % size;
						ComputePath(transform.position, transforms[index].position);
					}
				}
			}
			Debug.DrawLine(transform.position + Vector3.up, transforms[index].position + Vector3.up, Color.cyan);
			Debug.DrawLine(transforms[index].position, transforms[index].position + 2*Vector3.up, Color.green);
			if (currentPath != null) {
				for (int i=0; i<currentPath.vectorPath.Count-1; i++) {
					Debug.DrawLine(currentPath.vectorPath[i] + 0.2f*Vector3.up, currentPath.vectorPath[i+1] + 0.2f*Vector3.up, Color.cyan);
				}
				Vector3 closestNodeIt = (Vector3) (AstarPath.active.GetNearest(transforms[index].position).node.position);
				Debug.DrawLine(closestNodeIt, closestNodeIt+Vector3.up*1.5f, Color.red);
			}
		}
		
		// Detection time grows with distance. For example, with seenDelay 2 and visibility 30, a
		// player 15 units away must stay visible for 1 s, and at 3 units only 0.2 s.
		float realSeenDelay = seenDelay / visibilityDistance * Vector3.Distance(player.transform.position, transform.position);
		if (seen && timeSeen < realSeenDelay) {
			Color color = Color.red; 
			// The sight line fades from green to red as timeSeen approaches the detection delay.
			color = Color.Lerp(Color.green, Color.red, timeSeen/realSeenDelay);
			Vector3 iaHeight = transform.collider.bounds.center + new Vector3(0, transform.collider.bounds.extents.y - 0.1f, 0);
			Vector3 playerMiddle = player.transform.collider.bounds.center + Vector3.up*0.5f * transform.collider.bounds.extents.y;
			lineRenderer.enabled = true;
			lineRenderer.SetVertexCount(2);
			lineRenderer.SetColors(color, color);
			lineRenderer.SetWidth(0.1f, 0.1f);
			lineRenderer.SetPosition(0, iaHeight);
			lineRenderer.SetPosition(1, playerMiddle);
		}
		else {
			lineRenderer.enabled = false;
		}
		
		
		
		// Checks run in priority order: long enough in sight starts a chase, then close contact
		// starts a fight, and only otherwise is the costly surroundings scan run.
		if (timeSeen > realSeenDelay) {
			SetTrackState();
		}
		else if (IsPlayerTooNear()) {
			SetFightState();
		}
		
		else if (Time.frameCount % 60 == randomFrameOffset) {
			GameObject go;
			State goState;
			if (CheckSurroundings(out go, out goState)) {
				if (IsKO(goState))
					SetWonderState(go.transform.position);
				else
					SetTrackState();
			}
		}
	}
	void Track() {
		// Nothing moves until the melee weapon is drawn.
		if (GetWeapon(meleePref)) {
			if (currentPath == null || currentPath.GetTotalLength() < 0.1f) {
				animator.SetBool("IsRunning", false);
			}
			else if (currentPathPoint < currentPath.vectorPath.Count) {
				if (Move(currentPath.vectorPath[currentPathPoint] - transform.position, trackSpeed)) 
					animator.SetBool("IsRunning", true);
				else
					animator.SetBool("IsRunning", false);
					
				if (IsNearXZ(currentPath.vectorPath[currentPathPoint])) {
					currentPathPoint++;
				}
			}
			else {
				// The route is used up, so a new one toward the player's current position is
				// requested.
				ComputePath(transform.position, player.transform.position);
			}
			
			if (!animator.GetBool("IsRunning")) {
				SmoothOrient(player.transform.position - transform.position);
			}
			
			// Standing still within 10 units of the player holds a blocking pose.
			if (!animator.GetBool("IsRunning") && Vector3.Distance(player.transform.position, transform.position) < 10) {
				animator.SetBool("IsBlocking", true);
			}
			else {
				animator.SetBool("IsBlocking", false);
			}
			if (seen) {
				// Shooting takes priority over melee when there is ammo and a clear shot.
				if (IsPlayerShootable((int)rangePref) && ammo != 0) {
					SetShootState();
				}
				else if (IsNear(player.transform.position, meleeDistance)) {
					SetFightState();
				}
				else {
					// New route requests wait at least trackingComputePathPeriod after the last
					// successful one, and stop within 2 units.
					if (Vector3.Distance(transform.position, player.transform.position) > 2 && 
						Time.time > currentPathFoundTime + trackingComputePathPeriod) { // to limit computation
						ComputePath(transform.position, player.transform.position);
					}
				} 
			}
			// timeNotSeen is reset on every step the player is seen, so this needs 20 s of
			// continuous loss of sight.
			if (timeNotSeen > trackMaxDelay) {
				// warn: player can elude the ia with picking an object with the cursor
				// but this place is safe. Safe? Apparently not.
				SetWonderState(transform.position);
			}
		}
	}
	
	void Shoot() {
		if (GetWeapon(rangePref)) {
			animator.SetBool("IsShooting", true);
			if (seen) {
				transform.LookAt(new Vector3(player.transform.position.x, transform.position.y, player.transform.position.z));
			}
			else {
				// When the player is lost, this switches to Track. The second SetTrackState call
				// below then does nothing because of the guard in SetTrackState.
				SetTrackState();
			}
		
			if (seen && IsPlayerShootable((int)rangePref) && ammo != 0) {
				Vector3 iaShootPoint = transform.TransformPoint(weaponShootOffset[(int)selectedWeapon]);
				float shootHeight = player.GetComponent<CharacterController>().height * 0.8f;
				bool shot = heldWeapon[(int)selectedWeapon].GetComponent<Weapon>().Shoot(iaShootPoint, player.transform.position + Vector3.up*shootHeight);
				// Only positive ammo counts down, and only when the weapon reports that it fired.
				if (ammo >0 && shot)
					ammo --;
			}
			else {
				SetTrackState();
			}
		}
	}
	
	void Wonder() {
		if (currentPath == null) {
			animator.SetBool("IsRunning", false);
		}
		else if (currentPathPoint < currentPath.vectorPath.Count) {
			// While walking, the timeout is held at 6 s (10 - 4), so after arrival the character
			// waits about 4 s of not seeing the player before the next step.
			timeNotSeen = wonderMaxDelay - wonderWaitDelay;
			if (Move(currentPath.vectorPath[currentPathPoint] - transform.position, trackSpeed)) 
				animator.SetBool("IsRunning", true);
			else
				animator.SetBool("IsRunning", false);
				
			if (IsNearXZ(currentPath.vectorPath[currentPathPoint])) {
				currentPathPoint++;
				if (currentPathPoint == currentPath.vectorPath.Count) {
					// The ia waits in the present state a little before going back to its old position
					Move(Vector3.zero, 0);
				}
			}
		}
		else {
			if (timeNotSeen <= wonderMaxDelay) {
				animator.SetBool("IsRunning", false);
			}
			else {
				// Each expired wait either picks a new random point within plus or minus
				// wonderRadius around the search centre and waits again, or, once trackedTimes
				// reaches trackMaxTimes, lets the check below return to Normal. With the values
				// here that is one extra search point.
				trackedTimes++;
				if (trackedTimes < trackMaxTimes) {
					float deltaX = Random.Range(-wonderRadius, wonderRadius);
					float deltaZ = Random.Range(-wonderRadius, wonderRadius);
					ComputePath(transform.position, wonderPosition + new Vector3(deltaX, 0, deltaZ));
					timeNotSeen = wonderMaxDelay - wonderWaitDelay;
				}
			}
		}
		if (seen && IsPlayerShootable((int)rangePref) && ammo != 0) {
			SetShootState();
		}
		else if (IsPlayerTooNear()) {
			SetFightState();
		}
		else if (seen) {
			SetTrackState();
		}
		else if (timeNotSeen > wonderMaxDelay || trackedTimes >= trackMaxTimes) { // should not get lost in the same place often
			SetNormalState();
		}
	}
	
	void Fight() {
		if (GetWeapon(meleePref)) {
			if (!IsNear(player.transform.position, meleeDistance)) {
				SetTrackState();
			}
			else {
				SmoothOrient(player.transform.position - transform.position);
				// An attack chance of deltaTime / attackPeriod per step starts an attack every 2 s
				// on average, for example 1% per 0.02 s step. Blocking is checked afterwards with
				// about 6.7% per step, and when both fire in the same step Block wins because it
				// is set last.
				if (selectedWeapon == meleePref && UnityEngine.Random.Range(0, 1.0f) < Time.deltaTime / attackPeriod) {
					SetAttackState();
				}
				if (selectedWeapon == meleePref && UnityEngine.Random.Range(0, 1.0f) < Time.deltaTime / 0.3f ) {
					SetBlockState();
				}
			}
		}
	}
	
	void Block() {
		// Unlike the other melee states, blocking continues even while the weapon is not yet
		// drawn. The random checks then wait until it is.
		GetWeapon(meleePref);
		if (!IsNear(player.transform.position, meleeDistance)) {
			SetTrackState();
		}
		else {
			SmoothOrient(player.transform.position - transform.position);
			if (selectedWeapon == meleePref && UnityEngine.Random.Range(0, 1.0f) < Time.deltaTime / attackPeriod) {
				SetAttackState();
			}
			// Leaves the block for the fight stance after about 2 s on average.
			if (selectedWeapon == meleePref && UnityEngine.Random.Range(0, 1.0f) < Time.deltaTime / 2 ) {
				SetFightState();
			}
		}
	}
	
	void Attack() {
		if (GetWeapon(meleePref)) {
			SmoothOrient(player.transform.position - transform.position);
			// The animator's AttackEnd curve going positive marks the end of the swing.
			if (selectedWeapon != meleePref || animator.GetFloat("AttackEnd") > 0) {
				SetFightState();
			}
		}
	}
	void Stunned() {
		// Turns to face back along the impact, toward where the hit came from.
		SmoothOrient(-lastImpact);
		// isGrounded is set by OnCollisionEnter and cleared at the end of every FixedUpdate, so it
		// only reports a landing since the last step.
		if (isGrounded) {
			SetFightState();
		}
	}
	void Sleep() {
		SmoothOrient(-lastImpact);
		// Talks in its sleep about once every 10 s on average.
		if (Random.Range(0, 1.0f) < Time.deltaTime/10.0f) {
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateSleep"), Color.black);
		}
		CheckReinit();
	}
	void Float() {
		// Buoyancy is zero at or above 0.2 units over the water reference and grows linearly to
		// twice gravity at 1 unit or more below it. For example, 0.5 below gives a force equal to
		// gravity, pointing up.
		float height = transform.position.y - (floatingRef.y + 0.2f);
		height = Mathf.Clamp(height, -1, 0);
		rigidbody.AddForce(Physics.gravity * height / 0.5f);
		if (Random.Range(0, 1.0f) < Time.deltaTime/10.0f) {
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateFloat"+Random.Range(0, 3)), new Color(0.5f, 0.5f, 1));
		}
		CheckReinit();
	}
	
	void FixedUpdate() {
		float startTime = Time.realtimeSinceStartup;
		if (player == null)
			player = GameObject.FindGameObjectWithTag("Player");
		if (player == null)
			return;
		
		// The held weapon is marked active only while attacking or shooting. This overrides the
		// flag that ShowHeldWeapon and HideHeldWeapon set.
		heldWeapon[(int)selectedWeapon].GetComponent<Weapon>().selected = (state == State.Attack || state == State.Shoot);

		// Knocked-out characters keep their last sight counters frozen.
		if (!IsKO()) {
			seen = IsPlayerVisible();
			if (lookOut) {
				seen = seen && IsPlayerShootable((int)rangePref);
			}
			if (seen) {
				if (!lastSeen)
					nbTimesSeen ++;
				timeSeen += Time.deltaTime;
				timeNotSeen = 0;
			}
			else {
				timeSeen = 0;
				timeNotSeen += Time.deltaTime;
			}
			lastSeen = seen;
		}
		
		// keepCalm overrides everything this step: it forces Normal and a long not-seen time, so
		// no chase can start.
		if (keepCalm) {
			if (state != State.Normal)
				SetNormalState();
			seen = false;
			lastSeen = false;
			timeSeen = 0;
			timeNotSeen = 100;
		}
		
		// MegaAttack has no handler here, so a character in that state only updates its sight
		// counters.
		if (state == State.Normal) {
			Normal();
		}
		else if (state == State.Track) {
			Track();
		}
		else if (state == State.Shoot) {
			Shoot();
		}
		else if (state == State.Wonder) {
			Wonder();
		}
		else if (state == State.Fight) {
			Fight();
		}
		else if (state == State.Block) {
			Block();
		}
		else if (state == State.Attack) {
			Attack();
		}
		else if (state == State.Stunned) {
			Stunned();
		}
		else if (state == State.Sleep) {
			Sleep();
		}
		else if (state == State.Float) {
			Float();
		}
		float waterWaveFactor = 1;
		// A sleeping body makes no water waves.
		if (state == State.Sleep)
			waterWaveFactor = 0;
		if (waterContact)
			waterContact.SetParams(state != State.Float, false, rigidbody.velocity, waterWaveFactor);
		// The flag must be cleared here so that OnCollisionEnter can raise it again before the
		// next step.
		isGrounded = false;
		fixedUpdateTime = Time.realtimeSinceStartup - startTime;
	}
	
	void OnTriggerStay(Collider other) {
		if (other.tag == "Water") {
			// Floating starts once the character is more than half its height (1 unit) below the
			// water object's origin.
			if (transform.position.y < other.transform.position.y - height / 2)
				SetFloatState(other.transform.position);
		}
	}
	
	void OnCollisionEnter(Collision collision) {
		foreach (ContactPoint contact in collision.contacts) {
			// Only contacts below hip height count as ground, and touching the player never
			// counts.
			if (contact.point.y < transform.position.y + radius && !Utils.GetPlayer(collision.collider.gameObject)) {
				isGrounded = true;
			}
	    }
	}
}
