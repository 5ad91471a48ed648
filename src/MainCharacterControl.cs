/*
 * Drives the hero as a state machine on a Unity CharacterController. FixedUpdate first carries the
 * character with any moving platform, then Move runs the handler for the current State; that
 * handler builds moveDirection, moves through CharacterMove and picks the next state from the
 * contacts that move produced. CharacterMove wipes the contact data, and OnControllerColliderHit
 * refills it as ground, wall and under frames during controller.Move, so transition tests only
 * make sense after the move. State setters switch through CleanState, which resets animator flags,
 * capsule height and timeAtStateStart. Update turns buttons into item use, aiming and the
 * contextual actions chosen by OnTriggerStay; life, climb force and item data are kept in
 * SaveData.hero.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// One component holds the hero's movement state, held items, aiming and reticle. Its Unity
/// callbacks (Start, Update, FixedUpdate, OnGUI and the physics messages) all read and write the
/// same fields.
/// </summary>
public class MainCharacterControl : MonoBehaviour 
{	
	// Globals parameters
	private float climbBackSlopeAngle = 30.0f;
	private float climbFrontSlopeAngle = 30.0f;
	/// <summary>
	/// Thresholds on a surface normal's y, the cosine of its slope angle: y &gt;= 0.5 is walkable
	/// (up to 60°), 0.5 &gt; y &gt;= -0.5 is climbable, and y &lt; -0.5 is a roof. IsWalkable,
	/// IsClimbable and IsRoof are the only readers, so changing these values reclassifies every
	/// contact.
	/// </summary>
	private float climbStartLimit = 0.5f;
	private float climbEndLimit = -0.5f;
	/// <summary>
	/// Climb force regained per second while grounded or swimming. Climb drains one unit per
	/// second, so each second spent on a wall takes 0.4 s of standing to repay.
	/// </summary>
	private float climbForceReloadSpeed = 2.5f;
	/// <summary>
	/// Length of one climb step, also used as the extra reach above the head in RoofAboveHead and
	/// GroundAbove.
	/// </summary>
	private float climbJump = 0.5f;
	/// <summary>
	/// Duration in seconds of every ClimbMove interpolation, whether it is a step, a drop, a ledge
	/// get-up or a jump off the wall.
	/// </summary>
	private float timeClimbStep = 0.125f;
	/// <summary>
	/// Left at 0, so ClimbTransition only needs one airborne physics step with nothing below before
	/// a wall can be grabbed.
	/// </summary>
	private float timeInAirBeforeClimb;
	/// <summary>
	/// stepValue limits how far the wall plane may shift in depth between climb steps. marginValue
	/// pads the probe offsets. maxDepthValue is the largest allowed distance between the three limb
	/// contacts and a common plane.
	/// </summary>
	private float stepValue = 0.45f;
	private float marginValue = 0.1f;
	private float maxDepthValue = 0.33f;
	/// <summary>
	/// Gap kept between the capsule surface and the wall when the character is placed for climbing.
	/// </summary>
	private float distanceToWall = 0.02f;
	/// <summary>
	/// Extra downward reach, beyond one radius, that GroundBelow accepts when dropping off a wall
	/// onto ground.
	/// </summary>
	private float climbDownJumpToEarth = 0.5f;
	/// <summary>
	/// Grace periods measured from timeAtStateStart. Jumping is refused for the first 0.2 s of Run
	/// or Slide, and climb force only refills after 1 s in Run or Swim.
	/// </summary>
	private float timeBeforeJump = 0.2f;
	private float timeBeforeForceRefill = 1.0f;
	private float runSpeed = 5.0f;
	private float crouchSpeed = 2.0f;
	private float smoothOrientSpeed = 0.2f;
	/// <summary>
	/// Starting and maximum speed in Slide: SetSlideState starts at this speed and Slide clamps to
	/// it.
	/// </summary>
	private float slidePower = 20.0f;
	private float jumpSpeed = 5.0f;
	/// <summary>
	/// Time after SetStunnedState before Stunned may return to Run.
	/// </summary>
	private float stunnedDelay = 0.3f;
	/// <summary>
	/// How long Run or Slide may be without ground while falling before switching to Jump, so short
	/// drops and bumps keep the current state.
	/// </summary>
	private float timeInAirBeforeJump = 0.5f;
	private float swimSpeed = 3.0f;
	/// <summary>
	/// Camera-relative stick direction with length at most 1, rebuilt at the start of every Move.
	/// </summary>
	private Vector3 inputDirection;
	/// <summary>
	/// Time stamp written by CleanState on every state change. Grace periods, landing decisions and
	/// the jump air-control blend all measure from it.
	/// </summary>
	private float timeAtStateStart = 0.0f;
	/// <summary>
	/// Seconds without ground contact. CharacterMove accumulates it and CleanState zeroes it.
	/// </summary>
	private float timeInAir = 0.0f;
	/// <summary>
	/// Velocity in units per second. Each state handler updates it and CharacterMove applies it
	/// scaled by deltaTime.
	/// </summary>
	private Vector3 moveDirection;
	/// <summary>
	/// Ground normal, smoothed over frames by CorrectDirection.
	/// </summary>
	private Vector3 runNormal;
	/// <summary>
	/// Respawn point that Run records after 1 s on ground not tagged MovingPlatform; exposed
	/// through GetLastGroundPosition and GetLastGroundRotation.
	/// </summary>
	private Vector3 lastGroundPosition;
	private Quaternion lastGroundRotation;
	private float timeSinceLastGround = 0.0f;
	/// <summary>
	/// In Stunned this is the time the stun began; in Eject it is a duration added to
	/// timeAtStateStart. Its meaning therefore depends on which setter ran last.
	/// </summary>
	private float stunnedTime = 0.0f;
	/// <summary>
	/// Top-level states. Move runs one handler per value each physics step, and only the SetXState
	/// methods assign state.
	/// </summary>
	public enum State {Run, Climb, Slide, Jump, Eject, Slash, Stunned, Swim, Graple, Drown, Turtle, Landing };
	/// <summary>
	/// Climb sub-states. Wait reads input; Move, GetUp and Jump are all interpolated by ClimbMove
	/// and differ only in what happens when the target is reached.
	/// </summary>
	private enum ClimbState {Wait, Move, GetUp, Jump };
	private State state = State.Run;
	private ClimbState climbState = ClimbState.Wait;
	/// <summary>
	/// Endpoints shared by ClimbMove and Grappling: position and wall normal at the start and at
	/// the target, plus the start time that sets the interpolation parameter.
	/// </summary>
	private Vector3 climbObjectivePoint;
	private Vector3 climbObjectiveNormal;
	private Vector3 climbStartPoint;
	private Vector3 climbStartNormal;
	private Vector3 climbLastPosition;
	private float climbStartTime;
	private float backSlopeCoeff;
	private float frontSlopeCoeff;
	/// <summary>
	/// Contextual action and its trigger object. OnTriggerStay sets them, Update and
	/// ContextualAction read them, and every CharacterMove call resets them to None and null, so
	/// they stay set only while trigger callbacks keep refreshing them.
	/// </summary>
	[HideInInspector]
	public Action action = Action.None;
	[HideInInspector]
	public GameObject actionObject = null;
	/// <summary>
	/// Contacts reported by OnControllerColliderHit during the latest controller.Move.
	/// CharacterMove clears them, together with the contact flags of the frames below, before each
	/// move.
	/// </summary>
	private List<ControllerColliderHit> contactHits = new List<ControllerColliderHit>();
	private List<Frame> contactFrames = new List<Frame>();
	private ControllerColliderHit lastContactHit;
	private Frame lastContactFrame;
	private int nbContacts = 0;
	private CollisionFlags contactFlags = CollisionFlags.None;

	/// <summary>
	/// Most recent contact of each kind: ground (walkable normal), wall (climbable normal) and
	/// under (any normal with y above 0.01). Only their contact flags are reset per move, so their
	/// other fields can hold older data.
	/// </summary>
	private Frame lastGroundFrame;
	private Collider lastGroundCollider;
	private Frame lastWallFrame;
	private Collider lastWallCollider;
	private Frame lastUnderFrame;
	private Collider lastUnderCollider;
	/// <summary>
	/// Guard chosen by FindAutoTarget, plus the direction and point that a slash lunges toward.
	/// </summary>
	private Transform autoAimTarget = null;
	private Vector3 autoAimDirection;
	private Vector3 autoAimPosition;
	
	// Slash state variables
	private bool nextSlash = false;
	/// <summary>
	/// boContact is the staff's Weapon component; nextSlash is a combo request set by SetNextSlash
	/// and consumed when the current attack ends.
	/// </summary>
	private Weapon boContact;
	/// <summary>
	/// Previous AttackEnd animator value, kept so Slash can detect its rising edge.
	/// </summary>
	private float lastAttackEnd = 0.0f;
	/// <summary>
	/// Seconds since the last slash. After 3 s idle in Run with the staff selected, Run requests
	/// the put-away animation.
	/// </summary>
	private float timeSinceLastSlash = 0f;
	
	// Swim state variables
	private float timeSinceLastSwimSound = 0.0f;
	private WaterContact waterContact;
	/// <summary>
	/// Makes the drown effects in Swim and Drown play once; CleanState resets it.
	/// </summary>
	private bool hasDrown = false;
	
	// Ground state variables
	private float timeSinceLanding = 0f;
	
	// Moving platform variables
	private Transform activePlatform;
	/// <summary>
	/// activePlatform comes from the last walkable contact, and only objects tagged MovingPlatform
	/// are followed. At the end of FixedUpdate the character's position and rotation are saved both
	/// in world space and in the platform's local space; the next FixedUpdate compares the two to
	/// find how far the platform moved.
	/// </summary>
	private Vector3 activeLocalPlatformPoint;
	private Vector3 activeGlobalPlatformPoint;
	private Vector3 lastPlatformVelocity;
	private Quaternion activeLocalPlatformRotation;
	private Quaternion activeGlobalPlatformRotation;
	
	// Dialog variables
	private bool speaking = false;
	
	// Animations and components instances
	private Animator animator;
	private CharacterController controller;
	private GameObject mainCamera;
	private LineRenderer lineRenderer;
	[HideInInspector]
	public Transform meshTransform;
	private Transform rightHandTransform;
	private MeshRenderer[] renderers;
	private SkinnedMeshRenderer[] skinnedMeshRenderers;
	
	// Manage control devices
	private ControlManager controlManager;
	
	// Graphical parameters
	private GameObject ripples;
	private GameObject runSplashes;
	private ParticleSystem[] smokeParticleSystems;
	private ParticleSystem[] musicParticleSystems;
	private Vector3 eyePosition = new Vector3(0f, 1.25f, 0f);
	
	// Play variables
	private GameObject autoAim = null;
	private bool fire1DownDuringPlay = false;
	private bool fire2DownDuringPlay = false;
	private bool fire3DownDuringPlay = false;
	private bool jumpDownDuringPlay = false;
	private bool jumpDown = false;
	[HideInInspector]
	public bool enableMove = true;
	[HideInInspector]
	public bool enableAct = true;
	[HideInInspector]
	public bool enableJump = true;
	[HideInInspector]
	public bool enableInput = true;
	/// <summary>
	/// Item objects indexed by (int)ItemName in eight slots: heldItem holds the in-hand copies and
	/// hungItem the back-mounted ones. Slots never filled stay null, and the show and hide helpers
	/// skip them.
	/// </summary>
	private GameObject[] heldItem = new GameObject[8];
	private GameObject[] hungItem = new GameObject[8];
	/// <summary>
	/// Seconds each item's button has been held while standing still. It drives charge, the aiming
	/// delay and the reticle size.
	/// </summary>
	private float[] timeSinceDown = new float[8];
	/// <summary>
	/// Id of the last attack taken. Damage ignores a repeat of it unless the id is -1.
	/// </summary>
	private int lastHitNumber = -10;
	/// <summary>
	/// Item currently in hand; ItemName.None when nothing is drawn.
	/// </summary>
	private ItemName selectedItem = ItemName.None;
	
	// Bow aiming parameters
	private GameObject[] target = new GameObject[8];
	/// <summary>
	/// Reticle texture that OnGUI draws for the selected item, indexed like heldItem.
	/// </summary>
	public Texture[] targetTextures = new Texture[8];
	private bool isOnExit = false;
	/// <summary>
	/// Aim results refreshed by Aim. weapon is the held item's position and weapon2target a unit
	/// direction, where zero means no aim. weaponDistance is the reach along it: -1 means blocked
	/// and the item range means nothing was hit. targetPoint and targetNormal are the grapple
	/// landing pose.
	/// </summary>
	private Vector3 weapon = Vector3.zero;
	private Vector3 weapon2target = Vector3.zero;
	private float weaponDistance = 0f;
	private Vector3 targetPoint = Vector3.zero;
	private Vector3 targetNormal = Vector3.zero;
	/// <summary>
	/// True while a ranged item is drawn. It enables the reticle and lowers body opacity while
	/// charging.
	/// </summary>
	private bool showTarget = false;
	/// <summary>
	/// Aim height as a fraction from the top of the screen: 0.45 puts the reticle ray at 55% of the
	/// height from the bottom.
	/// </summary>
	private float targetHeightCoeff = 0.45f;
	/// <summary>
	/// Smoothed body opacity applied by SetGlobalAlpha.
	/// </summary>
	private float globalAlphaFactor = 1f;
	
	private float lastMusicTime = -1.0f;
	private float musicDelay = 0.5f;
	
	/// <summary>
	/// Water reference point passed in from the trigger. Its y is the level that Swim, Drown and
	/// the jump splash measure against.
	/// </summary>
	private Vector3 swimRef = Vector3.zero;
	
	// External API functions
	public float GetLife()
	{
		return SaveData.hero.life;
	}
	
	public float GetLifeMax()
	{
		return SaveData.hero.lifeMax;
	}
	
	public float GetClimbForce()
	{
		return SaveData.hero.climbForce;
	}
	
	public float GetClimbForceMax()
	{
		return SaveData.hero.climbForceMax;
	}
	
	public bool GetIsOnExit()
	{
		return this.isOnExit;
	}
	
	public State GetState()
	{
		return this.state;
	}
	
	public Vector3 GetLastGroundPosition()
	{
		return lastGroundPosition;
	}
	
	public Quaternion GetLastGroundRotation()
	{
		return lastGroundRotation;
	}
	
	/// <summary>
	/// States in which holding Block counts as a block in Damage. Climbing, slashing, swimming,
	/// grappling, landing, riding and drowning cannot block.
	/// </summary>
	private bool StateEnablesBlocking(State s)
	{
		return !(s == State.Climb || s == State.Slash || s == State.Swim || s == State.Graple || s == State.Landing || s == State.Turtle || s == State.Drown);
	}
	
	/// <summary>
	/// Applies one hit. A hit id equal to the previous one is ignored, so one attack reporting
	/// several contacts counts once; -1 bypasses this check. A block in an allowed state plays
	/// effects and staggers with a smaller bounce, but returns before life is reduced.
	/// </summary>
	public void Damage(float damage, Vector3 impact, int hit, string origin)
	{
		if(hit != this.lastHitNumber || hit == -1)
		{
			Debug.Log("Hit " + hit + " at " + Time.time);
			this.lastHitNumber = hit;
			MouseCameraControl cameraControl = this.mainCamera.GetComponent<MouseCameraControl>();
			cameraControl.SetBuzz(0.1f, 0.5f);
			
			GameObject echo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), this.transform.position + Vector3.up, Quaternion.identity);
			echo.GetComponent<SoundEcho>().radius = 5f;
			Utils.Instantiate("Prefabs/Effects/Particles/hitBurst", this.transform.position + Vector3.up * controller.height, Quaternion.identity);
			
			if(Input.GetButton("Block") && this.StateEnablesBlocking(this.state))
			{
				Utils.Instantiate("Prefabs/Effects/Particles/clingParticles", this.transform.position + Vector3.up, Quaternion.identity);
				Utils.Instantiate("Prefabs/Sounds/woodSound", this.transform.position + Vector3.up * controller.height, Quaternion.identity);
				this.SetStunnedState(impact, true);
				return;
			}
			else
			{
				cameraControl.SetBlur(3.0f);
				// Extra smoke and sound play only for hits whose origin name contains one of the
				// two marker strings.
				if(origin.Contains("anchorRoot") || origin.Contains("fistRoot"))
				{
					Utils.Instantiate("Prefabs/Effects/Particles/hitSmoke", this.transform.position + Vector3.up, Quaternion.identity);
					Utils.Instantiate("Prefabs/Utils/megaHitSound", this.transform.position + Vector3.up, Quaternion.identity);
				}
			}
	
			// Life is clamped at 0. Update sends the player to the title menu once life is not
			// positive, and Stunned sets the sleeping animation at exactly 0.
			SaveData.hero.life -= damage;
			if(SaveData.hero.life <= 0.0f)
			{
				SaveData.hero.life = 0.0f;
			}
			this.SetStunnedState(impact);
		}
	}
	
	public void SetPosition(Vector3 newPos)
	{
		this.SetPosition(newPos, Quaternion.identity);
	}
	
	/// <summary>
	/// Teleports and resets movement. Clearing activePlatform stops FixedUpdate from applying an
	/// old platform delta, and the camera is re-initialised. SetRunState does nothing when the
	/// state is already Run, so in that case timers are kept.
	/// </summary>
	public void SetPosition(Vector3 newPos, Quaternion newOrient)
	{
		this.transform.position = newPos;
		this.transform.rotation = newOrient;
		this.activePlatform = null;
		this.moveDirection = Vector3.zero;
		Camera.main.GetComponent<MouseCameraControl>().InitPosition();
		this.SetRunState();
		this.waterContact.ReinitDryTime();
	}
	
	/// <summary>
	/// Initialisation order matters. Components and Transform lookups come first, then the item
	/// prefabs are parented to hand bones and hidden. Renderers are collected last, so the attached
	/// items are included in the opacity fading.
	/// </summary>
	void Start()
	{
		this.controller = GetComponent<CharacterController>();
		this.animator = GetComponentInChildren<Animator>();
		this.animator.SetLayerWeight(1, 1.0f);
		this.mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		
		GameObject controlLogicGameObject = GameObject.FindGameObjectWithTag("ControlManager");
		if(controlLogicGameObject)
		{
			this.controlManager = controlLogicGameObject.GetComponent<ControlManager>();
		}
		
		this.meshTransform = this.transform.Find("hero");
		this.backSlopeCoeff = Mathf.Tan(climbBackSlopeAngle / 180.0f * Mathf.PI);
		this.frontSlopeCoeff = Mathf.Tan(climbFrontSlopeAngle / 180.0f * Mathf.PI);
		// Line renderer used both for debug contact frames and for the grapple rope; hidden until
		// needed.
		this.lineRenderer = this.gameObject.AddComponent<LineRenderer>();
		this.lineRenderer.material = (Material)Resources.Load("Materials/particleAdditive", typeof(Material));
		this.lineRenderer.enabled = false;
		
		this.moveDirection = Vector3.zero;
		this.runNormal = Vector3.up;
		this.lastGroundPosition = this.transform.position;
		this.lastGroundRotation = this.transform.rotation;
		this.smokeParticleSystems = this.transform.Find("runSmoke").GetComponentsInChildren<ParticleSystem>();
		// Emission starts at zero; Run and Slash raise it.
		this.SetRunSmokeRate(0f);
		
		this.musicParticleSystems = this.transform.Find("musicNotes").GetComponentsInChildren<ParticleSystem>();
		this.DisableNotes();
		
		this.waterContact = this.GetComponent<WaterContact>();
		
		this.rightHandTransform = this.transform.Find("hero/heroArmature/root/spine1/spine2/spine3/shoulder_r/upperArm_r/lowerArm_r/hand_r");
		Transform leftHandweaponTransform = this.transform.Find("hero/heroArmature/root/spine1/spine2/spine3/shoulder_l/upperArm_l/lowerArm_l/hand_l/weapon_l");
		Transform rightHandweaponTransform = this.transform.Find("hero/heroArmature/root/spine1/spine2/spine3/shoulder_r/upperArm_r/lowerArm_r/hand_r/weapon_r");
		
		// Each hand-held item is instantiated once and later hidden by scale rather than
		// destroyed. Several slots share each hand's weapon bone.
		this.heldItem[(int)ItemName.Bo] = Utils.Instantiate("Prefabs/Items/boRoot");
		this.SetBoneParent(this.heldItem[(int)ItemName.Bo].transform, rightHandweaponTransform);
		this.heldItem[(int)ItemName.Arrow] = Utils.Instantiate("Prefabs/Items/bowRoot");
		this.SetBoneParent(this.heldItem[(int)ItemName.Arrow].transform, leftHandweaponTransform);
		this.heldItem[(int)ItemName.Stones] = Utils.Instantiate("Prefabs/Items/slingRoot");
		this.SetBoneParent(this.heldItem[(int)ItemName.Stones].transform, leftHandweaponTransform);
		this.heldItem[(int)ItemName.Grapple] = Utils.Instantiate("Prefabs/Items/grapple");
		this.SetBoneParent(this.heldItem[(int)ItemName.Grapple].transform, rightHandweaponTransform);
		this.heldItem[(int)ItemName.Bomb] = Utils.Instantiate("Prefabs/Items/bombInHand");
		this.SetBoneParent(this.heldItem[(int)ItemName.Bomb].transform, rightHandweaponTransform);
		this.heldItem[(int)ItemName.RegenFruit] = Utils.Instantiate("Prefabs/Items/regenFruitInHand");
		this.SetBoneParent(this.heldItem[(int)ItemName.RegenFruit].transform, rightHandweaponTransform);
		this.heldItem[(int)ItemName.Flute] = Utils.Instantiate("Prefabs/Items/flute");
		this.SetBoneParent(this.heldItem[(int)ItemName.Flute].transform, leftHandweaponTransform);
		// The staff hitbox starts disarmed. ShowHeldItem and SetSlashState switch selected on;
		// HideHeldItem and CleanState switch it off.
		this.boContact = this.heldItem[(int)ItemName.Bo].GetComponentInChildren<Weapon>();
		this.boContact.damage = 1f;
		this.boContact.impactPower = 3.0f;
		this.boContact.selected = false;
		
		Transform hungBoTransform = this.transform.Find("hero/heroArmature/root/spine1/spine2/spine3/backBo");
		this.hungItem[(int)ItemName.Bo] = Utils.Instantiate("Prefabs/Items/backBoRoot");
		this.SetBoneParent(this.hungItem[(int)ItemName.Bo].transform, hungBoTransform);
		
		this.HideAllHeldItems();
		
		// The auto-aim marker and the per-item targets start at zero scale. Refresh3DGUI scales
		// the marker up when a target exists.
		this.autoAim = Utils.Instantiate("Prefabs/Utils/autoAim");
		this.autoAim.transform.localScale = Vector3.zero;
		this.target[(int)ItemName.Arrow] = Utils.Instantiate("Prefabs/Utils/bowTarget");
		this.target[(int)ItemName.Arrow].transform.localScale = Vector3.zero;
		this.target[(int)ItemName.Stones] = Utils.Instantiate("Prefabs/Utils/slingshotTarget");
		this.target[(int)ItemName.Stones].transform.localScale = Vector3.zero;
		this.target[(int)ItemName.Grapple] = Utils.Instantiate("Prefabs/Utils/grappleTarget");
		this.target[(int)ItemName.Grapple].transform.localScale = Vector3.zero;
		this.target[(int)ItemName.Bomb] = Utils.Instantiate("Prefabs/Utils/bombTarget");
		this.target[(int)ItemName.Bomb].transform.localScale = Vector3.zero;
		this.target[(int)ItemName.RegenFruit] = Utils.Instantiate("Prefabs/Utils/bombTarget");
		this.target[(int)ItemName.RegenFruit].transform.localScale = Vector3.zero;
		
		this.renderers = this.GetComponentsInChildren<MeshRenderer>();
		this.skinnedMeshRenderers = this.GetComponentsInChildren<SkinnedMeshRenderer>();
	}
	
	/// <summary>
	/// Snaps an item onto a bone with zero local offset. The world rotation makes the item's
	/// forward follow the bone's right axis and its up follow the bone's forward.
	/// </summary>
	private void SetBoneParent(Transform child, Transform parentBone)
	{
		child.parent = parentBone;
		child.localPosition = Vector3.zero;
		child.rotation = Quaternion.LookRotation(parentBone.right, parentBone.forward);
	}
	
	/// <summary>
	/// Draws item i only if its slot exists and the save marks it enabled, arming its Weapon if it
	/// has one. The back-mounted copy is hidden so only one copy shows.
	/// </summary>
	private void ShowHeldItem(ItemName i)
	{
		if(heldItem[(int)i] && SaveData.hero.items[(int)i].enabled)
		{
			heldItem[(int)i].transform.localScale = Vector3.one;
			Weapon weaponContact = heldItem[(int)i].GetComponent<Weapon>();
			if(weaponContact)
			{
				weaponContact.selected = true;
			}
		}
		if(hungItem[(int)i])
		{
			hungItem[(int)i].transform.localScale = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Inverse of ShowHeldItem. The hand copy is hidden and disarmed; the back copy is shown only
	/// when the item is enabled and hidden otherwise.
	/// </summary>
	public void HideHeldItem(ItemName i)
	{
		if(heldItem[(int)i])
		{
			heldItem[(int)i].transform.localScale = Vector3.zero;
			Weapon weaponContact = heldItem[(int)i].GetComponent<Weapon>();
			if(weaponContact)
			{
				weaponContact.selected = false;
			}
		}
		if(hungItem[(int)i] && SaveData.hero.items[(int)i].enabled)
		{
			hungItem[(int)i].transform.localScale = Vector3.one;
		}
		else if(hungItem[(int)i])
		{
			hungItem[(int)i].transform.localScale = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Covers all eight slots, including the ones left null.
	/// </summary>
	private void HideAllHeldItems()
	{
		for(int i = 0; i < 8; i++)
		{
			this.HideHeldItem((ItemName)i);
		}
	}
	
	/// <summary>
	/// Puts every item away and clears the GetItem request that Run raises after 3 s idle with the
	/// staff.
	/// </summary>
	public void GetBackBo()
	{
		Debug.Log("Get Back Bo Event!!!");
		this.HideAllHeldItems();
		this.selectedItem = ItemName.None;
		this.animator.SetBool("GetItem", false);
	}
	
	// Transition functions
	private void CleanState()
	{
		this.animator.SetBool("IsClimbing", false);
		this.animator.SetBool("IsClimbMoving", false);
		this.animator.SetBool("IsClimbMovingRight", false);
		this.animator.SetBool("IsClimbMovingLeft", false);
		this.animator.SetBool("IsJumping", false);
		this.animator.SetBool("IsStunned", false);
		this.animator.SetBool("IsRunning", false);
		this.animator.SetInteger("IsAimingNb", 0);
		this.animator.SetBool("IsGrapling", false);
		this.animator.SetBool("IsSwimming", false);
		this.animator.SetBool("IsFloating", false);
		this.animator.SetBool("IsBlocking", false);
		this.animator.SetBool("IsCrouching", false);
		this.animator.SetBool("IsLanding", false);
		this.animator.SetBool("IsSliding", false);
		// Keeps only the mesh's yaw, so the body stands upright again.
		Vector3 meshEuler = this.meshTransform.rotation.eulerAngles;
		this.meshTransform.rotation = Quaternion.Euler(0f, meshEuler.y, 0f);
		
		// A parent exists only while riding a turtle. The top object is added to TeleportUtils'
		// list before the character detaches.
		if(transform.parent != null)
		{
			TeleportUtils.AddToTeleportList(Utils.GetTopParent(transform.parent.gameObject));
			transform.parent = null;
		}
		
		this.lineRenderer.enabled = false;
		this.boContact.selected = false;
		this.timeInAir = 0.0f;
		// ClimbMove and Grappling disable the controller while interpolating; every state change
		// turns it back on.
		this.controller.enabled = true;
		this.hasDrown = false;
		this.StandUp();
		this.SetRunSmokeRate(0f);
		MeleeWeaponTrail [] meleeweapontrail = heldItem[(int)ItemName.Bo].GetComponentsInChildren<MeleeWeaponTrail>();
		foreach(MeleeWeaponTrail w in meleeweapontrail)
		{
		    w.Emit=false;
		}
		this.timeAtStateStart = Time.time;
	}
	
	/// <summary>
	/// The early return leaves timers and velocity untouched on repeated calls. Otherwise velocity
	/// is zeroed and smoke restarts. The character crouches at once if a 1.65-high capsule does not
	/// fit, because StandUp inside CleanState has just restored full height.
	/// </summary>
	public void SetRunState()
	{
		if(this.state == State.Run)
		{
			return;
		}
		State oldState = this.state;
		this.state = State.Run;
		this.CleanState();
		this.animator.SetInteger("AttackNumber", 0);
		// Landing from a jump spawns dust at the feet.
		if(oldState == State.Jump)
		{
			this.CreateJumpSmoke(moveDirection.y);
		}
		this.timeInAir = 0.0f;
		this.moveDirection = Vector3.zero;	
		this.EnableRunSmoke();
		
		Debug.Log(Time.time + " Set Run");
		
		bool isCrouchMandatory = this.IsCrouchMandatory(this.transform.position);
		if(isCrouchMandatory)
		{
			this.Crouch();
		}
		Debug.Log("End set run" + this.transform.position.ToString("f6"));
	}
	
	/// <summary>
	/// No early return, because Grappling re-enters Climb at its target. Every call restarts a
	/// ClimbState.Move interpolation from the current position and facing toward point and normal.
	/// Smoke plays only when coming from another state.
	/// </summary>
	private void SetClimbingState(Vector3 point, Vector3 normal)
	{
		if(this.state != State.Climb)
		{
			Utils.Instantiate("Prefabs/Effects/Particles/jumpSmoke", this.transform.position + this.controller.center, Quaternion.identity);
		}
		this.CleanState();
		this.state = State.Climb;
		this.animator.SetInteger("AttackNumber", 0);
		this.animator.SetBool("IsClimbing", true);
		this.climbState = ClimbState.Move;
		this.climbStartPoint = this.transform.position;
		this.climbStartNormal = -this.transform.forward;
		this.climbObjectivePoint = point;
		this.climbObjectiveNormal = normal;
		this.climbStartTime = Time.time;
		this.HideAllHeldItems();
		this.selectedItem = ItemName.None;
		this.timeInAir = 0.0f;
		this.moveDirection = Vector3.zero;
		Debug.Log("Set Climb");
		this.activePlatform = null;
	}
	
	/// <summary>
	/// Uses the same start and target fields as climbing, but Grappling advances them at a fixed
	/// speed instead of over a fixed time.
	/// </summary>
	private void SetGrapleState(Vector3 point, Vector3 normal)
	{	
		if(this.state == State.Graple)
		{
			return;
		}
		this.CleanState();
		this.state = State.Graple;
		this.animator.SetInteger("AttackNumber", 0);
		this.animator.SetBool("IsGrapling", true);
		this.climbState = ClimbState.Move;
		this.climbStartPoint = this.transform.position;
		this.climbStartNormal = -this.transform.forward;
		this.climbObjectivePoint = point;
		this.climbObjectiveNormal = normal;
		this.climbStartTime = Time.time;
		this.timeInAir = 0.0f;
		this.moveDirection = Vector3.zero;
		Debug.Log("Set Graple");
		this.activePlatform = null;
	}
	
	/// <summary>
	/// The starting velocity is gravity projected onto the wall plane, at full slidePower. Example:
	/// wall normal (0, 0.28, 0.96) gives -up + 0.28 n = (0, -0.92, 0.27), normalized (0, -0.96,
	/// 0.28), so moveDirection is (0, -19.2, 5.6). It relies on lastWallFrame from the move that
	/// triggered SlideTransition.
	/// </summary>
	private void SetSlideState()
	{
		if(this.state == State.Slide)
		{
			return;
		}
		this.state = State.Slide;
		this.CleanState();
		this.animator.SetInteger("AttackNumber", 0);
		this.animator.SetBool("IsSliding", true);
		this.timeInAir = 0.0f;
		Vector3 pseudoSlidePower = -Vector3.up - Vector3.Dot(-Vector3.up, lastWallFrame.normal) * this.lastWallFrame.normal;
		this.moveDirection = pseudoSlidePower.normalized * this.slidePower;
		Debug.Log("Set Slide");
	}
	
	/// <summary>
	/// Defaults to a jump with impulse.
	/// </summary>
	public void SetJumpState(Vector3 direction)
	{
		this.SetJumpState(direction, true);
	}
	
	/// <summary>
	/// With impulse, vertical speed becomes jumpSpeed (5), or 1.2 times that (6) when leaving
	/// water, and the horizontal part of direction is kept. Without impulse the current velocity is
	/// kept, so walking off an edge starts the fall at running speed. Ignored when already jumping.
	/// </summary>
	public void SetJumpState(Vector3 direction, bool impulse)
	{
		if(this.state == State.Jump)
		{
			return;
		}
		if(impulse)
		{
			if(this.state == State.Swim)
			{
				this.moveDirection = new Vector3(direction.x, 1.2f * jumpSpeed, direction.z);
			}
			else
			{
				this.moveDirection = new Vector3(direction.x, jumpSpeed, direction.z);
			}
		}
		
		if(this.state == State.Run)
		{
			this.CreateJumpSmoke(moveDirection.y);
		}
		
		// The splash is placed at the water level stored in swimRef, not at the feet.
		if(this.state == State.Swim)
		{
			Vector3 toWaterSplashPos = new Vector3(this.transform.position.x, this.swimRef.y, this.transform.position.z);
			Utils.Instantiate("Prefabs/Effects/Particles/littleWaterSplashDroplets", toWaterSplashPos, Quaternion.identity);
		}
		
		this.state = State.Jump;
		this.CleanState();
		this.animator.SetInteger("AttackNumber", 0);
		this.animator.SetBool("IsJumping", true);
		this.timeInAir = 0.0f;
		Debug.Log("Set Jump");
		this.activePlatform = null;
	}
	
	/// <summary>
	/// Knock-off without the stun animation. Velocity takes direction's horizontal part plus either
	/// jumpSpeed or direction.y. _stunTime is stored as a duration: Eject stays ballistic for that
	/// long, then hands over to Jump. Leaving a wall first moves the character to the position
	/// GetBackSafePosition returns.
	/// </summary>
	public void SetEjectState(Vector3 direction, bool impulse, float _stunTime)
	{
		if(this.state == State.Eject)
		{
			return;
		}
		this.moveDirection = new Vector3(direction.x, impulse ? jumpSpeed : direction.y, direction.z);
		
		if(this.state == State.Run)
		{
			this.CreateJumpSmoke(moveDirection.y);
		}
		
		State oldState = this.state;
		this.state = State.Eject;
		this.CleanState();
		if(oldState == State.Climb)
		{
			Vector3 posClimbExit;
			bool getBackSafeOK = this.GetBackSafePosition(this.transform.position, out posClimbExit);
			if(!getBackSafeOK)
			{
				Debug.LogError("Eject from climb can't find safe pos! This shouldn't happen)");
			}
			this.transform.position = posClimbExit;
		}
		this.animator.SetInteger("AttackNumber", 0);
		this.animator.SetBool("IsJumping", true);
		this.timeInAir = 0.0f;
		this.stunnedTime = _stunTime;
		Debug.Log("Set Eject");
		this.activePlatform = null;
	}
	
	public void SetEjectState(Vector3 direction)
	{
		this.SetEjectState(direction, true);
	}
	
	/// <summary>
	/// Default Eject duration before falling into Jump is 1.2 s.
	/// </summary>
	public void SetEjectState(Vector3 direction, bool impulse)
	{
		this.SetEjectState(direction, impulse, 1.2f);
	}
	
	/// <summary>
	/// Touchdown after a long fall or slide: dust, camera shake, then a fixed 0.8 s stop counted by
	/// timeSinceLanding before Landing returns to Run.
	/// </summary>
	public void SetLandingState()
	{
		if(this.state == State.Landing)
		{
			return;
		}
		this.state = State.Landing;
		Utils.Instantiate("Prefabs/Effects/Particles/landingSmoke", this.transform.position + 0.7f * Vector3.up, Quaternion.identity);
		this.mainCamera.GetComponent<MouseCameraControl>().SetBuzz(0.1f, 0.5f);
		this.CleanState();
		this.animator.SetInteger("AttackNumber", 0);
		this.animator.SetBool("IsLanding", true);
		this.CreateJumpSmoke(10f);
		this.timeInAir = 0.0f;
		this.timeSinceLanding = 0.0f;
		Debug.Log("Set Landing");
	}
	
	/// <summary>
	/// Starts a staff swing. A queued combo increments AttackNumber, otherwise it restarts at 1;
	/// Slash later uses this number as damage. The lunge target is the auto-aim guard if there is
	/// one, else the camera-relative stick direction when longer than 0.1, else straight ahead,
	/// placed at the selected item's range.
	/// </summary>
	public void SetSlashState()
	{
		this.state = State.Slash;
		this.CleanState();
		
		if(this.nextSlash)
		{
			this.animator.SetInteger("AttackNumber", this.animator.GetInteger("AttackNumber") + 1);
		}
		else
		{
			this.animator.SetInteger("AttackNumber", 1);
		}
		this.autoAimTarget = this.FindAutoTarget(Input.GetAxis("Vertical"), Input.GetAxis("Horizontal"));
		Vector3 directionFromCamera = this.GetDirectionFromCamera(Input.GetAxis("Vertical"), Input.GetAxis("Horizontal"));
		if(autoAimTarget == null)
		{
			if(directionFromCamera.magnitude > 0.1f)
			{
				this.autoAimDirection = directionFromCamera;
			}
			else
			{
				this.autoAimDirection = this.transform.forward;
			}
			this.autoAimPosition = this.transform.position + autoAimDirection * SaveData.hero.items[(int)this.selectedItem].range;
		}
		else
		{
			this.autoAimDirection = (autoAimTarget.position - this.transform.position).normalized;
			this.autoAimPosition = autoAimTarget.position;
		}
		this.nextSlash = false;
		this.timeSinceLastSlash = 0.0f;
		// Gives every swing a new hit id, wrapping to 0 after int.MaxValue - 1.
		this.boContact.hitNumber = (this.boContact.hitNumber + 1) % int.MaxValue;
		this.boContact.selected = true;
		this.EnableRunSmoke();
		Utils.Instantiate("Prefabs/Utils/swooshSound", this.transform.position, Quaternion.identity);
		Debug.Log(Time.time + " Set Slash " + this.animator.GetInteger("AttackNumber"));
	}
	
	/// <summary>
	/// Charged attack. AttackNumber 100 tells Slash to enlarge the staff hitbox and raise damage to
	/// 5. It always lunges straight ahead at item range, ignoring auto-aim and any queued combo.
	/// </summary>
	public void SetMegaAttackState()
	{
		this.state = State.Slash;
		this.CleanState();
		this.animator.SetInteger("AttackNumber", 100);
		Debug.Log("Mega Attack !");
		this.autoAimDirection = this.transform.forward;
		this.autoAimPosition = this.transform.position + this.transform.forward * SaveData.hero.items[(int)this.selectedItem].range;
		this.nextSlash = false;
		this.boContact.hitNumber = (this.boContact.hitNumber + 1) % int.MaxValue;
		this.boContact.selected = true;
		this.EnableRunSmoke();
		Utils.Instantiate("Prefabs/Utils/swooshSound", this.transform.position, Quaternion.identity);
		Utils.Instantiate("Prefabs/Utils/fireSound", this.transform.position, Quaternion.identity);
		Debug.Log(Time.time + " Set MegaAttack " + this.animator.GetInteger("AttackNumber"));
		Camera.main.GetComponent<MouseCameraControl>().SetBuzz(0.1f, 0.5f);
	}
	
	/// <summary>
	/// Queues one more swing; Slash reads it when AttackEnd rises. ActionUp only calls this inside
	/// the AttackNext window.
	/// </summary>
	public void SetNextSlash()
	{
		Debug.Log(Time.time + " Next Slash");
		this.nextSlash = true;
	}
	
	public void SetStunnedState(Vector3 impactSpeed)
	{
		this.SetStunnedState(impactSpeed, false);
	}
	
	/// <summary>
	/// No early return, so a new hit restarts the stun. Knockback velocity is the impact's
	/// horizontal part plus 3 upward (1.5 when blocked), scaled by 1.5 at zero life. Example:
	/// impact (4, 0, 0), unblocked, at zero life gives (6, 4.5, 0). In a low space the character
	/// only crouches instead of playing the stagger.
	/// </summary>
	public void SetStunnedState(Vector3 impactSpeed, bool block)
	{
		
		State oldState = this.state;
		this.state = State.Stunned;
		this.CleanState();
		this.animator.SetInteger("AttackNumber", 0);
		if(oldState == State.Climb)
		{
			Vector3 posClimbExit;
			bool getBackSafeOK = this.GetBackSafePosition(this.transform.position, out posClimbExit);
			if(!getBackSafeOK)
			{
				Debug.LogError("Stunned from climb can't find safe pos! This shouldn't happen)");
			}
			this.transform.position = posClimbExit;
		}
		else
		{
			bool isCrouchMandatory = this.IsCrouchMandatory(this.transform.position);
			if(isCrouchMandatory)
			{
				this.Crouch();
			}
			else
			{
				this.animator.SetBool("IsStunned", !block);
				this.animator.SetBool("IsFightIdle", block);
				this.animator.SetBool("IsBlocking", true);
			}
		}
		
		this.timeInAir = 0.0f;
		this.stunnedTime = Time.time;
		float impulseY = 3.0f;
		if(block)
		{
			impulseY = 1.5f;
		}
		this.moveDirection = new Vector3(impactSpeed.x, impulseY, impactSpeed.z);
		if(SaveData.hero.life <= 0)
		{
			this.moveDirection = 1.5f * this.moveDirection;
		}
		Debug.Log("Set Stunned");
		this.activePlatform = null;
	}
	
	/// <summary>
	/// Ignored while rising in a jump, so a jump out of the water is not caught again by the water
	/// trigger. Without the swim ability the character drowns instead. Calling it while already
	/// swimming does nothing.
	/// </summary>
	public void SetSwimState(Vector3 reference)
	{
		if(this.state == State.Jump && this.moveDirection.y > 0f)
		{
			return;
		}
		
		if(!SaveData.hero.swimEnabled)
		{
			this.SetDrownState(reference);
			return;
		}
		
		if(this.state == State.Swim)
		{
			return;
		}
		this.state = State.Swim;
		this.CleanState();
		this.animator.SetBool("IsFloating", true);
		this.animator.SetInteger("AttackNumber", 0);
		this.HideAllHeldItems();
		this.selectedItem = ItemName.None;
		this.swimRef = reference;
		Debug.Log("Set Swim");
		this.activePlatform = null;
	}
	
	/// <summary>
	/// Spawns a turtle 0.45 below the character and parents the character to its spine bone, so the
	/// character is carried without the controller. CleanState on the next state change detaches
	/// it.
	/// </summary>
	public void SetTurtleState(Vector3 reference)
	{
		if(!SaveData.hero.swimEnabled)
		{
			this.SetDrownState(reference);
			return;
		}
		
		if(this.state == State.Turtle)
		{
			return;
		}
		this.state = State.Turtle;
		this.CleanState();
		this.animator.SetInteger("AttackNumber", 0);
		this.HideAllHeldItems();
		this.selectedItem = ItemName.None;
		this.swimRef = reference;
		Debug.Log("Set Turtle");
		
		Instantiate(Resources.Load("Prefabs/Sounds/conchSound"), this.transform.position, Quaternion.identity);
		GameObject spawnedTurtle = (GameObject)Instantiate(Resources.Load("Prefabs/Animals/turtle"), this.transform.position - Vector3.up * 0.45f , Quaternion.identity);
		this.transform.parent = spawnedTurtle.transform.Find("turtle/turtleArmature/root/spine");
		this.activePlatform = null;
	}
	
	/// <summary>
	/// Uses the floating animation like Swim; Drown then sinks the character and starts the backup
	/// coroutine once.
	/// </summary>
	public void SetDrownState(Vector3 reference)
	{
		if(this.state == State.Drown)
		{
			return;
		}
		this.state = State.Drown;
		this.CleanState();
		this.animator.SetBool("IsFloating", true);
		this.animator.SetInteger("AttackNumber", 0);
		this.HideAllHeldItems();
		this.selectedItem = ItemName.None;
		this.swimRef = reference;
		Debug.Log("Set Drown");
		this.activePlatform = null;
	}
	
	
	private void CreateJumpSmoke(float moveDirectionY)
	{
		Utils.Instantiate("Prefabs/Effects/Particles/jumpSmoke", this.transform.position + Vector3.up * 0.25f, Quaternion.identity);
	}
	
	public void EnableRunSmoke()
	{
		foreach(ParticleSystem p in this.smokeParticleSystems)
		{
			p.enableEmission = true;
		}
	}
	
	public void DisableRunSmoke()
	{
		foreach(ParticleSystem p in this.smokeParticleSystems)
		{
			p.enableEmission = false;
		}
	}
	
	/// <summary>
	/// Rate is ten particles per second per unit of f. Run passes stick length × speed × 0.2, so
	/// full-stick running at 5 gives 10 per second and crouching at 2 gives 4.
	/// </summary>
	public void SetRunSmokeRate(float f)
	{
		foreach(ParticleSystem p in this.smokeParticleSystems)
		{
			p.emissionRate = 10f * f;
		}
	}
	
	public void EnableNotes()
	{
		foreach(ParticleSystem p in this.musicParticleSystems)
		{
			p.enableEmission = true;
		}
	}
	
	public void DisableNotes()
	{
		foreach(ParticleSystem p in this.musicParticleSystems)
		{
			p.enableEmission = false;
		}
	}
	
	// Transition testing functions
	
	// Can move to slide state
	private bool SlideTransition(Vector3 position)
	{
		// Slide needs no ground contact, no upward velocity, and a wall contact whose normal
		// points slightly upward (y above 0.01). Wall frames only hold climbable normals (y below
		// 0.5), so this covers slopes between 60° and about 89.4°.
		if(this.RunTransition(position))
		{
			return false;
		}
		if(this.moveDirection.y > 0.0f)
		{
			return false;
		}
		if(lastWallFrame.contact && this.lastWallFrame.normal.y > 0.01f)
		{
			Debug.Log("Slide transition ! " + this.lastWallFrame.normal.ToString("f7"));
			return true;
		}
		return false;
	}
	
	// Can move to run state
	private bool RunTransition(Vector3 position)
	{	
		// True when the last move touched walkable ground and the character is not moving upward,
		// so the first frames of a jump never count as landing.
		if(this.moveDirection.y > 0.0f)
		{
			return false;
		}
		if(lastGroundFrame.contact)
		{
			return true;
		}
		return false;
	}
	
	// Useful for crouch up jump test
	private bool LargeRunTransition(Vector3 position)
	{
		// Wider ground probe for Run's slide test. Five rays start one radius above the feet, at
		// the centre and one radius front, back, left and right, and each reaches three radii
		// down. Any walkable hit means ground is close enough that Run does not start sliding.
		RaycastHit downHit;
		RaycastHit downBackHit;
		RaycastHit downFrontHit;
		RaycastHit downLeftHit;
		RaycastHit downRightHit;
		float largeDistance = controller.radius * 3;
		
		if(Physics.Raycast(position + transform.up * controller.radius, -transform.up, out downHit, largeDistance, Utils.playerContactMoveMask)	&& IsWalkable(downHit.normal)
		|| Physics.Raycast(position + (transform.up - transform.forward) * controller.radius, -transform.up, out downBackHit, largeDistance, Utils.playerContactMoveMask)	&& IsWalkable(downBackHit.normal)
		|| Physics.Raycast(position + (transform.up + transform.forward) * controller.radius, -transform.up, out downFrontHit, largeDistance, Utils.playerContactMoveMask)	&& IsWalkable(downFrontHit.normal)
		|| Physics.Raycast(position + (transform.up - transform.right) * controller.radius, -transform.up, out downLeftHit, largeDistance, Utils.playerContactMoveMask)	&& IsWalkable(downLeftHit.normal)
		|| Physics.Raycast(position + (transform.up + transform.right) * controller.radius, -transform.up, out downRightHit, largeDistance, Utils.playerContactMoveMask)	&& IsWalkable(downRightHit.normal)	)
		{
			return true;
		}
		return false;
	}
	
	// Can move from run to climb state
	private bool ClimbTransition(Vector3 point, Vector3 direction, out Vector3 climbObjectivePoint, out Vector3 climbObjectiveNormal)
	{
		// All conditions must hold, and they are checked in this order so the raycasts in
		// CheckFinalClimbPosition run last: a contact in the last move, its object tagged
		// Climbable, climb force left, time in air above timeInAirBeforeClimb, and a climbable
		// contact normal (the frame's -forward). The out values stay zero unless the final check
		// is reached.
		climbObjectivePoint = Vector3.zero;
		climbObjectiveNormal = Vector3.zero;
		
		return this.nbContacts > 0
					&& (this.lastContactHit.gameObject.tag == "Climbable")
					&& SaveData.hero.climbForce > 0
					&& this.timeInAir > this.timeInAirBeforeClimb
					&& this.IsClimbable(-this.lastContactFrame.forward)
					&& this.CheckFinalClimbPosition(point, direction, out climbObjectivePoint, out climbObjectiveNormal);
	}
	
	// Contact and frame computing functions
	private void ComputeContactFrame(Vector3 point, Vector3 normal, out Frame frame)
	{
		// Builds an orthonormal frame at a contact, with forward pointing into the surface. The
		// seed up vector is world up for steep surfaces but the character's forward for walkable
		// ones, because on near-flat ground world up is almost parallel to forward and their cross
		// product would vanish.
		if(!this.IsWalkable(normal))
		{
			frame.up = Vector3.up;
		}
		else
		{
			frame.up = this.transform.forward;
		}
		
		frame.forward = -normal;
		// The cross products re-orthogonalise the frame: right is made perpendicular to the seed
		// and to forward, then up is rebuilt from forward and right.
		frame.right = Vector3.Cross(frame.up, frame.forward);
		frame.right.Normalize();
		frame.up = Vector3.Cross(frame.forward, frame.right);
		frame.up.Normalize();
		
		frame.point = point;
		frame.normal = normal;
		frame.contact = true;
	}
	
	// Frame drawing function
	private void DisplayContactFrame(Vector3 position, Vector3 right, Vector3 forward, Vector3 up)
	{
		// Debug helper that draws a frame's right, back-out and up axes as one five-point line.
		this.lineRenderer.enabled = true;
		this.lineRenderer.SetVertexCount(5);
		this.lineRenderer.SetColors(Color.red, Color.green);
		this.lineRenderer.SetWidth(0.2f, 0.2f);
		this.lineRenderer.SetPosition(0, position + right);
		this.lineRenderer.SetPosition(1, position);
		this.lineRenderer.SetPosition(2, position - forward);
		this.lineRenderer.SetPosition(3, position);
		this.lineRenderer.SetPosition(4, position + up);
	}
	
	// Frame drawing function
	private void DisplayContactFrame(Frame frame)
	{
		this.DisplayContactFrame(frame.point, frame.right, frame.forward, frame.up);
	}
	
	// Control and physic update functions
	
	// Get a move direction for a control reading (vertical and horizontal)
	private Vector3 GetDirectionFromCamera(float vertical, float horizontal)
	{
		// Flattens camera forward and right onto the ground plane and combines the stick axes with
		// them. Lengths above 1 are normalized but shorter ones are kept: (1, 1) gives length 1
		// instead of 1.41, while (0.5, 0) keeps 0.5 for slow movement.
		Vector3 cameraForwardProj = new Vector3(this.mainCamera.transform.forward.x, 0.0f, this.mainCamera.transform.forward.z);
		cameraForwardProj.Normalize();
		Vector3 cameraRightProj = new Vector3(this.mainCamera.transform.right.x, 0.0f, this.mainCamera.transform.right.z);
		cameraRightProj.Normalize();
		Vector3 inputDirection = vertical * cameraForwardProj + horizontal * cameraRightProj;
		if(inputDirection.sqrMagnitude > 1.0f)
		{
			inputDirection.Normalize();
		}
		return inputDirection;
	}
	
	// Call a controller move
	private CollisionFlags CharacterMove(Vector3 direction)
	{
		// The only path through which states call controller.Move. timeInAir is updated from the
		// previous move's ground contact and a 0.2 ray below, before the contact data is wiped;
		// Move then refills that data through OnControllerColliderHit. While the controller is
		// disabled no move happens and the previous flags are returned.
		bool isColliderBelow = Physics.Raycast(this.transform.position, -Vector3.up, 0.2f, Utils.playerContactMoveMask);
		if(this.controller.enabled
			&& !this.lastGroundFrame.contact && !isColliderBelow)
		{
			this.timeInAir = this.timeInAir + Time.deltaTime;
		}
		else
		{
			this.timeInAir = 0.0f;
		}
		
		this.nbContacts = 0;
		this.lastContactFrame.contact = false;
		this.lastWallFrame.contact = false;
		this.lastGroundFrame.contact = false;
		this.lastUnderFrame.contact = false;
		this.contactHits.Clear();
		this.contactFrames.Clear();
		
		// The contextual action is reset on every move, so OnTriggerStay must set it again for it
		// to stay available.
		this.action = Action.None;
		this.actionObject = null;
		
		if(this.controller.enabled)
		{
			contactFlags = this.controller.Move(direction);
		}
		return contactFlags;
	}
	
	// Orient the character in the direction
	private void CharacterSmoothOrient(Vector3 direction)
	{
		// Turns 20% of the remaining angle toward the horizontal part of direction on each call; a
		// zero or vertical direction leaves yaw unchanged. CorrectRotation then strips pitch and
		// roll either way.
		direction.Normalize();
		if(direction.x != 0 || direction.z != 0)
		{
			Quaternion orient;
			orient = new Quaternion();
			orient.SetLookRotation(direction);
			this.transform.rotation = Quaternion.Slerp(this.transform.rotation, orient, this.smoothOrientSpeed);
		}
		CorrectRotation();
	}
	
	// Function to correct rotation to avoid tilts
	private void CorrectRotation()
	{
		// Keeps only yaw on the root, so the capsule never tilts.
		Vector3 euler = this.transform.rotation.eulerAngles;
		Quaternion orient = Quaternion.Euler(0f, euler.y, 0f);
		this.transform.rotation = orient;
	}
	
	// This function get the distance to cast rays according to position, normal and margins
	private float GetRaycastOffsetAndDistance(Vector3 refPos, Vector3 newPos, out float distanceMax)
	{
		// Sizes a climb probe ray. The returned offset moves the ray start back from the wall:
		// step × cos30 ≈ 0.39, plus |deltaY| × tan30, plus 0.1. A level point therefore gets about
		// 0.49 and a point 1.2 higher about 1.18. distanceMax adds both offsets, a radius, the
		// wall gap and the lean band over the full height, so the ray reaches past the target
		// wall.
		float deltaY = (newPos - refPos).y;
		
		// Get back offset
		float backOffset = this.stepValue * Mathf.Cos(this.climbBackSlopeAngle / 180.0f * Mathf.PI) + Mathf.Abs(deltaY) * this.backSlopeCoeff + this.marginValue;
		// Get front offset
		float frontOffset = this.stepValue * Mathf.Cos(this.climbFrontSlopeAngle / 180.0f * Mathf.PI) + Mathf.Abs(deltaY) * this.frontSlopeCoeff + this.marginValue;
		
		// Get distance, to cast up to corner 0
		distanceMax = backOffset + frontOffset + controller.radius + distanceToWall + controller.height * backSlopeCoeff;
		
		// Points above the reference take the back offset and others the front one; with both
		// angles at 30° the two are equal.
		if(deltaY > 0.0f)
		{
			return backOffset;
		}
		return frontOffset;
	}
	
	// This function ensure that the final position is correct if climbing from front
	private bool CheckFinalClimbPosition(Vector3 position, Vector3 direction, out Vector3 correctedPosition, out Vector3 correctedNormal)
	{
		return this.CheckFinalClimbPosition(position, direction, out correctedPosition, out correctedNormal, true);
	}
	
	// This function ensure that the final position, according to the last climb position will be accessible
	private bool CheckFinalClimbPosition(Vector3 position, Vector3 direction, out Vector3 correctedPosition, out Vector3 correctedNormal, bool checkMoveDistance)
	{
		// Tests whether the character can hang at position facing along direction, and returns the
		// adjusted pose. Five rays are cast along direction: upper-left, lower-left and
		// lower-right limb points 0.8 radius to the side, plus mid-height and feet on the axis.
		// All must hit and four must be Climbable. The three limb normals must be climbable and
		// nearly coplanar, and the resulting capsule must not overlap, must pass
		// IsSafeClimbPosition and must have a back-out position.
		float controllerHeight = this.controller.height;
		float controllerRadius = this.controller.radius;
		// right = up × direction; for example, direction +z gives +x.
		Vector3 right = Vector3.Cross(Vector3.up, direction);
		Vector3 up = Vector3.up;
		correctedPosition = Vector3.zero;
		correctedNormal = Vector3.zero;
		
		bool contact1;
		bool contact3;
		bool contact2;
		bool contactMiddle1;
		bool contactMiddle2;
		
		RaycastHit hit;
		RaycastHit hit3;
		RaycastHit hit2;
		RaycastHit hitmTop;
		
		Vector3 up1Position = position + (controllerHeight - controllerRadius) * up - 0.8f * controllerRadius * right;
		Vector3 up2Position = position + controllerRadius * up - 0.8f * controllerRadius * right;
		Vector3 up3Position = position + controllerRadius * up + 0.8f * controllerRadius * right;
		Vector3 upmTopPosition = position + controllerHeight / 2.0f * up;
		Vector3 upmBottomPosition = position;
		
		float climb1UpDistance;
		up1Position -= direction * this.GetRaycastOffsetAndDistance(position, up1Position, out climb1UpDistance);
		float climb2UpDistance;
		up2Position -= direction * this.GetRaycastOffsetAndDistance(position, up2Position, out climb2UpDistance);
		float climb3UpDistance;
		up3Position -= direction * this.GetRaycastOffsetAndDistance(position, up3Position, out climb3UpDistance);
		float climbmTopUpDistance;
		upmTopPosition -= direction * this.GetRaycastOffsetAndDistance(position, upmTopPosition, out climbmTopUpDistance);
		float climbmBottomUpDistance;
		upmBottomPosition -= direction * this.GetRaycastOffsetAndDistance(position, upmBottomPosition, out climbmBottomUpDistance);
		
		contact1 = Physics.Raycast(up1Position, direction, out hit, climb1UpDistance, Utils.playerClimbMask);
		contact2 = Physics.Raycast(up2Position, direction, out hit2, climb2UpDistance, Utils.playerClimbMask);
		contact3 = Physics.Raycast(up3Position, direction, out hit3, climb3UpDistance, Utils.playerClimbMask);
		contactMiddle1 = Physics.Raycast(upmTopPosition, direction, out hitmTop, climbmTopUpDistance, Utils.playerClimbMask);
		contactMiddle2 = Physics.Raycast(upmBottomPosition, direction, climbmBottomUpDistance, Utils.playerClimbMask);
		
		// The feet ray must hit, but the tag of what it hits is not checked.
		if(	!contact1 || !contact3 || !contact2
			|| !contactMiddle1 || !contactMiddle2
			|| hit.collider.tag != "Climbable" || hit3.collider.tag != "Climbable" || hit2.collider.tag != "Climbable" || hitmTop.collider.tag !=  "Climbable")
		{
			Debug.Log("Member Ray pb " + contact1 + contact2 + contact3 + contactMiddle1 + contactMiddle2);
			return false;
		}
		
		// Two normals are built. The averaged hit normal, pointing into the wall, measures
		// coplanarity; the plane through the three limb points gives the final normal. With
		// direction +z, (hit3 - hit2) runs along +x and (hit - hit2) along +y, so their cross
		// product points into the wall and correctedNormal, its negative, points out.
		Vector3 newNormal = -((hit3.normal + hit2.normal + hit.normal) / 3.0f).normalized;
		Vector3 newNormal2 = Vector3.Cross(hit3.point - hit2.point, hit.point - hit2.point);
		newNormal2.Normalize();
		right = Vector3.Cross(up, newNormal2);
		up = Vector3.Cross(newNormal2, right);
		
		if(!IsClimbable(hit2.normal) || !IsClimbable(hit.normal) || !IsClimbable(hit3.normal))
		{
			Debug.Log("Pente trop negative (plafond!) ou trop horizontale (sol) " + hit2.normal.y + " " + this.climbEndLimit);
			return false;
		}
		// Distances of the upper and right points from the plane through the left lower point.
		// Either one above 0.33 rejects uneven holds.
		float depth1 = Mathf.Abs(Vector3.Dot(newNormal, hit3.point - hit2.point));
		float depth2 = Mathf.Abs(Vector3.Dot(newNormal, hit.point - hit2.point));
		if(depth1 > this.maxDepthValue || depth2 > this.maxDepthValue)
		{
			Debug.Log("Appuis non coplanaires: " + depth1 + " " + depth2);
			return false;
		}
		
		correctedNormal = -newNormal2;
		Vector3 horizontalNormal = new Vector3(correctedNormal.x, 0, correctedNormal.z);
		horizontalNormal.Normalize();
		
		// Placement is midway between the two lower hits, lowered by one radius, then pushed out
		// along the flattened wall normal by radius plus the 0.02 gap, so the capsule rests just
		// off the wall.
		correctedPosition = 0.5f * (hit2.point + hit3.point) - controllerRadius * Vector3.up + (controllerRadius + distanceToWall) * horizontalNormal;
		if(checkMoveDistance)
		{
			// The depth change is limited to stepValue only when the new surface faces the
			// character (dot above 0.9, within about 26°). This stops a step from landing on a
			// parallel wall more than 0.45 nearer or farther.
			float dirDotNormal = Vector3.Dot(newNormal2, transform.forward);
			if(dirDotNormal > 0.9f)
			{
				float maxDepthMove = Vector3.Dot(newNormal2, correctedPosition - transform.position);
				if(Math.Abs(maxDepthMove) > this.stepValue)
				{
					Debug.Log("Depth diff pb" + Math.Abs(maxDepthMove));
					return false;
				}
			}
		}
		
		// Any overlap of the climb capsule at the new spot rejects it.
		if(Physics.CheckCapsule(correctedPosition + Vector3.up * controllerRadius, correctedPosition + Vector3.up * (controllerHeight - controllerRadius), controllerRadius, Utils.playerClimbWaterTest))
		{
			return false;
		}
		if(!this.IsSafeClimbPosition(correctedPosition, correctedNormal))
		{
			Debug.Log("Contact filet?");
			return false;
		}
		Vector3 safePos;
		if(!this.GetBackSafePosition(correctedPosition, out safePos))
		{
			Debug.Log("No safe Back Pos!");
			return false;
		}
		return true;
	}
	
	
	// Simple raycast tester
	private bool RoofAboveHead(Vector3 position, float distY)
	{
		// Casts a ray along the mesh's up axis; dividing the length by up.y keeps its vertical
		// reach at distY when the mesh leans with a wall. A hit only counts if its normal is a
		// roof (y below -0.5).
		RaycastHit hitAbove;
		bool hasHitAbove = Physics.Raycast(position, meshTransform.up, out hitAbove, distY / meshTransform.up.y, Utils.playerClimbMask);
		Debug.DrawLine(position, position + distY * transform.up, Color.magenta, 2f);
		Debug.Log("roof : " + hasHitAbove + " " + IsRoof(hitAbove.normal));
		
		return hasHitAbove && IsRoof(hitAbove.normal);
	}
	
	/// <summary>
	/// Default reach is one climb step above the full height: 0.5 + height.
	/// </summary>
	private bool RoofAboveHead(Vector3 position)
	{
		return this.RoofAboveHead(position, climbJump + this.controller.height);
	}
	
	// safety check function (Better use Capsule test)
	private bool IsSafeClimbPosition(Vector3 position, Vector3 normal)
	{
		// Builds a wall-aligned up axis from normal and probes three columns (left edge, centre
		// and right edge of the capsule) with rays up the body and back down; any hit rejects the
		// spot. Height is divided by up.y, for example 1.6 / 0.866 ≈ 1.85 on a wall leaning 30°.
		Vector3 right = Vector3.Cross(normal, Vector3.up);
		right.Normalize();
		Vector3 up = Vector3.Cross(right, normal);
		up.Normalize();
		float tempHeight = this.controller.height / up.y;
		float tempRadius = this.controller.radius;
		
		for(int i = -1; i < 2; i++)
		{
			bool test1 = Physics.Raycast(position + i * tempRadius * right, up, tempHeight, Utils.playerClimbMask);
			bool test2 = Physics.Raycast(position + i * tempRadius * right + up * tempHeight, -up, tempHeight, Utils.playerClimbMask);
			if(test1 || test2)
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Looks for a ledge top to climb onto. It starts forward past the wall and above the head
	/// (height - radius + half a step along mesh up), moves another radius forward and 2 up, then
	/// sphere casts straight down by that height plus 2. Success needs walkable ground and room for
	/// a 0.85-high capsule, which a crouch fits.
	/// </summary>
	private bool GroundAbove(Vector3 position, out Vector3 getUpPosition)
	{
		getUpPosition = Vector3.zero;
		
		// Get ray start
		float climbHalfUpDistance = this.controller.height - controller.radius + climbJump / 2.0f;
		Vector3 climbHalfUpMove = this.meshTransform.up * climbHalfUpDistance / this.meshTransform.up.y;
		Vector3 transform2Ray = position + this.transform.forward * (controller.radius + this.distanceToWall) + climbHalfUpMove;
		
		// get ray direction
		transform2Ray += controller.radius * this.transform.forward + 2 * this.transform.up;
		// Get Ray length
		float distance2Cast = climbHalfUpDistance + 2f;
		
		// Do the raycast and get point
		RaycastHit hit;
		Vector3 point;
		bool contactGround = Utils.RaySphereCast(transform2Ray, this.controller.radius, -this.transform.up, out hit, out point, distance2Cast, Utils.playerClimbMask);
		
		// Check if getUp is possible
		if(!contactGround) return false;
		
		// The sphere centre minus one radius gives the foot position on the ledge.
		getUpPosition = point - Vector3.up * this.controller.radius;
		
		bool isStandUpOK = this.IsStandUpPosOK(getUpPosition, 0.85f);
		
		return isStandUpOK && this.IsWalkable(hit.normal);
	}
	
	// Test if getDown is possible
	private bool GroundBelow(Vector3 position, out Vector3 belowPosition)
	{
		// Init return value
		belowPosition = Vector3.zero;
		
		// Get high position
		Vector3 backSafePosition;
		// Drop-down test: it first backs away from the wall, then sphere casts down from one
		// radius above that spot for 0.5 + radius. belowPosition is only meaningful when true is
		// returned.
		bool getBackSafeOK = this.GetBackSafePosition(position, out backSafePosition);
		if(!getBackSafeOK)
		{
			return false;
		}
		
		// Cast sphere below
		Vector3 spherePos;
		RaycastHit hit;
		bool contactGround;
		float distance2Cast = climbDownJumpToEarth + controller.radius;
		contactGround = Utils.RaySphereCast(backSafePosition + controller.radius * Vector3.up, controller.radius, -this.transform.up, out hit, out spherePos, distance2Cast, Utils.playerClimbMask);
		
		// Get return value
		belowPosition = spherePos - controller.radius * Vector3.up;
		
		return contactGround && this.IsWalkable(hit.normal);
	}
	
	// Cast the character to the back
	private bool GetBackSafePosition(Vector3 position, out Vector3 safePos)
	{
		// Asks Utils.CapsuleBackCast for a free capsule position behind the character along
		// -forward. Climbs are refused when none exists, and a stun or eject from a wall moves the
		// character to the result.
		bool isOk = Utils.CapsuleBackCast(position, -this.transform.forward, this.controller.radius, 1.6f, 0.1f, 10, out safePos, Utils.playerClimbMask);
		if(!isOk)
		{
			Debug.Log("Can't get safe back pos");
		}
		return isOk;
	}
	
	// Test climb capabilities
	private bool IsWalkable(Vector3 normal)
	{
		// Examples: a normal with y 0.7 (about 45°) is walkable, 0 (a vertical wall) is climbable,
		// and -0.8 is a roof. The boundaries 0.5 and -0.5 fall into walkable and climbable.
		return normal.y >= climbStartLimit;
	}
	
	private bool IsClimbable(Vector3 normal)
	{
		return normal.y < climbStartLimit && normal.y >= climbEndLimit;
	}
	
	private bool IsRoof(Vector3 normal)
	{
		return normal.y < climbEndLimit;
	}
	
	// Compute velocity to obey to contact
	private Vector3 CorrectDirection(Vector3 direction)
	{
		// Get run Normal
		RaycastHit hitDown;
		// Bends a horizontal run direction along the ground, with the ground normal smoothed 20%
		// per call. Downhill (dot above 0.1) it projects onto the slope and keeps horizontal
		// speed: n (0.6, 0.8, 0) and d (1, 0, 0) give (1, -0.75, 0). Uphill (dot below -0.1) it
		// stays horizontal but shrinks by the squared cosine: n (-0.6, 0.8, 0) gives (0.64, 0, 0).
		// Level or steep ground, or no hit, leaves it unchanged.
		Vector3 actualRunNormal = Vector3.up;
		bool hasHitBelow = Physics.Raycast(this.transform.position + 0.1f * Vector3.up, -Vector3.up, out hitDown, 0.5f, Utils.playerContactMoveMask);
		if(hasHitBelow)
		{
			actualRunNormal = hitDown.normal;
		}
		
		this.runNormal = Vector3.Lerp(this.runNormal, actualRunNormal, 0.2f);
		this.runNormal.Normalize();
		
		// Compute directions to prevent velocity to increase on slope
		Vector3 localDirection = direction;
		if( hasHitBelow
			&& Vector3.Dot(this.runNormal, direction) > 0.1f && this.IsWalkable(this.runNormal) )
		{
			localDirection -= this.runNormal * Vector3.Dot(direction, this.runNormal);
			float realNorm = direction.magnitude;
			float striktNorm = new Vector3(localDirection.x, 0, localDirection.z).magnitude;
			localDirection = localDirection * realNorm / striktNorm;
		}
		else if(	hasHitBelow
				&& Vector3.Dot(this.runNormal, direction) < -0.1f && this.IsWalkable(this.runNormal) )
		{
			Vector3 localForce = this.runNormal * Vector3.Dot(direction, this.runNormal);
			localDirection -= localForce;
			float realNorm = direction.magnitude;
			float striktNorm = new Vector3(localDirection.x, 0, localDirection.z).magnitude;
			localDirection = direction * striktNorm / realNorm;
		}
		
		return localDirection;
	}
	
	// function to test if there is enought space to stand up
	private bool IsStandUpPosOK(Vector3 point)
	{
		// Overlap test for a full-height capsule against the crouch mask; true means standing
		// fits.
		Vector3 lowerSpherePos = point + Vector3.up * this.controller.radius; 
		Vector3 upperSpherePos = point + Vector3.up * (this.controller.height - this.controller.radius);
		bool standup = Physics.CheckCapsule(lowerSpherePos, upperSpherePos, this.controller.radius, Utils.playerContactCrouchMask);
		return !standup;
	}
	
	// function to test if there is enought space to stand up
	private bool IsStandUpPosOK(Vector3 point, float height)
	{
		Vector3 lowerSpherePos = point + Vector3.up * this.controller.radius; 
		Vector3 upperSpherePos = point + Vector3.up * (height - this.controller.radius);
		bool standup = Physics.CheckCapsule(lowerSpherePos, upperSpherePos, this.controller.radius, Utils.playerContactCrouchMask);
		return !standup;
	}
	
	// function to test if it is mandatory to crouch
	private bool IsCrouchMandatory(Vector3 point)
	{
		// Standing is ruled out when a 1.65-high capsule, started 0.031 above the point, overlaps
		// anything. Both values go beyond the 1.6 standing capsule, so this check is stricter than
		// the capsule itself.
		bool notOk = !this.IsStandUpPosOK(point + 0.031f * Vector3.up, 1.65f);
		if(notOk)
		{
			Debug.Log("Crouch mandatory at " + point.ToString("f6") + " " + (point + 0.01f * Vector3.up).ToString("f6"));
		}
		return notOk;
	}
	
	/// <summary>
	/// Fight mode holds if any guard within 30 units is alerted and closer than 5, or is in its
	/// shoot state anywhere inside that sphere. Run performs this overlap query on every step.
	/// </summary>
	private bool IsFightMode()
	{
		GameObject go;
		Collider[] tagColliders = Physics.OverlapSphere(this.transform.position, 30.0f);
		foreach(Collider col in tagColliders)
		{
			go = Utils.GetGuard(col.gameObject);
			if(go != null)
			{
				
				if(go.GetComponent<Ia>().IsAlerted() && Vector3.Distance(this.transform.position, col.transform.position) < 5.0f)
				{
					return true;
				}
				else if(go.GetComponent<Ia>().GetState() == Ia.State.Shoot)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	// Function to crouch 
	private bool Crouch()
	{
		// Switches to the 0.8 crouch capsule with its centre at half height and lifts the
		// character by 0.005. Returns true only when the height actually changed (tolerance
		// 0.005); Run uses that to cancel the step's movement.
		if(Mathf.Abs(controller.height - 0.8f) > 0.005f)
		{
			this.controller.height = 0.8f;
			this.controller.center = Vector3.up * this.controller.height * 0.5f;
			this.animator.SetBool("IsCrouching", true);
			this.transform.position += 0.005f * Vector3.up;
			Debug.Log("Crouch !");
			return true;
		}
		return false;
	}
	
	// Function to stand up 
	private bool StandUp()
	{
		// Mirror of Crouch for the 1.6 standing capsule; CleanState calls it on every state
		// change.
		if(Mathf.Abs(controller.height - 1.6f) > 0.005f)
		{
			this.controller.height = 1.6f;
			this.controller.center = Vector3.up * this.controller.height * 0.5f;
			this.animator.SetBool("IsCrouching", false);
			this.transform.position += 0.005f * Vector3.up;
			Debug.Log("Stand Up !");
			return true;
		}
		return false;
	}
	
	// Run state function
	private void Run(float verticalRaw, float horizontalRaw, bool jump)
	{
		// Update jump
		if(this.lastGroundFrame.contact)
		{
			// Ground state, in this order: record respawn and refill climb force, choose crouch or
			// stand, update animation and smoke, build velocity from input and gravity, turn,
			// move, then choose jump, slide, stop or fall from the new contacts. Grounded steps
			// reset velocity here, so gravity only builds up while airborne.
			this.moveDirection = Vector3.zero;
			// The respawn point is refreshed at most once per second, and only while standing on
			// an object not tagged MovingPlatform.
			if(this.timeSinceLastGround > 1.0f && this.activePlatform && this.activePlatform.tag != "MovingPlatform")
			{
				lastGroundPosition = this.transform.position;
				lastGroundRotation = this.transform.rotation;
				this.timeSinceLastGround = 0.0f;
			}
			// Refill waits timeBeforeForceRefill after entering Run and is capped at
			// climbForceMax.
			if(Time.time - timeAtStateStart > this.timeBeforeForceRefill)
			{
				SaveData.hero.climbForce += climbForceReloadSpeed * Time.deltaTime;
				if(SaveData.hero.climbForce > SaveData.hero.climbForceMax)
				{
					SaveData.hero.climbForce = SaveData.hero.climbForceMax;
				}
			}
		}
		else
		{
			// In the air only vertical speed carries over; horizontal speed comes fresh from input
			// every step.
			this.moveDirection = new Vector3(0.0f, this.moveDirection.y, 0.0f);
		}
		
		Debug.DrawRay(lastGroundPosition, 2.0f * Vector3.up, Color.yellow, 3f);
		
		bool isFightMode = this.IsFightMode();
		bool block = Input.GetButton("Block");
		bool isCrouchMandatory = this.IsCrouchMandatory(this.transform.position);
		// No headroom forces the block, and with it the crouch path.
		if(isCrouchMandatory) block = true;
		float actualRunSpeed = this.runSpeed;
		bool headCollide = false;
		
		// Transition to crouch
		if((!isFightMode && block && !this.showTarget) || isCrouchMandatory)
		{
			headCollide = this.Crouch();
			actualRunSpeed = this.crouchSpeed;
		}
		else
		{
			headCollide = this.StandUp();
		}
		
		this.animator.SetBool("IsFightIdle", isFightMode && block && !isCrouchMandatory);
		
		// Final weapon ride
		if(!isFightMode && !this.animator.GetBool("IsCrouching") && this.selectedItem == ItemName.Bo && this.timeSinceLastSlash > 3.0f && !this.animator.GetBool("IsRunning"))
		{
			// After 3 s idle with the staff, not crouching and out of fight mode, the put-away
			// animation is requested; GetBackBo clears it.
			this.animator.SetBool("GetItem", true);
		}
		
		this.animator.SetBool("IsRunning", verticalRaw != 0 || horizontalRaw != 0 || inputDirection.magnitude > 0.35f);
		this.SetRunSmokeRate(this.inputDirection.magnitude * actualRunSpeed * 0.2f);
		Vector3 localInputDirection = this.CorrectDirection(this.inputDirection);
		
		this.moveDirection = this.moveDirection + actualRunSpeed * localInputDirection;
		this.moveDirection = this.moveDirection + Physics.gravity * Time.deltaTime;
		// A capsule resize on this step cancels movement for the step.
		if(headCollide)
		{
			this.moveDirection = Vector3.zero;
		}
		
		Vector3 orientDirection = inputDirection;
		// While aiming, or standing in fight idle, the body turns horizontally toward the reticle
		// point instead of following the stick.
		if(this.animator.GetInteger("IsAimingNb") != 0 || (this.animator.GetBool("IsFightIdle") && !this.animator.GetBool("IsRunning")) )
		{
			orientDirection = this.GetCurrentTargetPosition() - this.transform.position;
			orientDirection = orientDirection - orientDirection.y * Vector3.up;
		}
		if(GameManager.GetInGameState() != GameManager.InGameState.Dialog)
		{
			speaking = false;
		}
		// During a dialog the character turns toward actionObject, the object being talked to.
		if(speaking)
		{
			Vector3 globalDialogDirection = actionObject.transform.position - this.transform.position;
			orientDirection = new Vector3(globalDialogDirection.x, 0f, globalDialogDirection.z).normalized;
		}
		this.CharacterSmoothOrient(orientDirection);
		
		// Call character controller
		CollisionFlags contactFlags = this.CharacterMove(this.moveDirection * Time.deltaTime);
		
		// Transitions use contacts from the move just made. jump is the held button here, so
		// holding it starts the next jump once 0.2 s have passed in Run. Slide is chosen only when
		// no walkable ground lies within three radii.
		if(this.lastUnderFrame.contact)
		{
			if(this.enableJump && jump && Time.time - this.timeAtStateStart > this.timeBeforeJump && !isCrouchMandatory)
			{
				this.SetJumpState(this.moveDirection);
			}
			else if(this.SlideTransition(this.transform.position) && !this.LargeRunTransition(this.transform.position))
			{
				this.SetSlideState();
			}
			else
			{
				this.moveDirection = Vector3.zero;
			}
		}
		else if(this.timeInAir > this.timeInAirBeforeJump && this.moveDirection.y < 0.0f)
		{
			// Airborne for over 0.5 s and falling: switch to Jump without impulse, keeping the
			// fall speed.
			this.SetJumpState(this.moveDirection, false);
		}
	}

	// Slide state function
	private void Slide(float horizontal, bool jump)
	{
		// Get run Normal
		RaycastHit hitDown;
		// Steep-slope slide. Gravity is projected along the surface found by a downward sphere
		// cast, steering is limited to a share of the current speed, total speed is capped at
		// slidePower, and the state exits to Jump, Landing, Run or a fall.
		bool hasHitBelow;
		float distDown = this.controller.height - this.controller.radius + this.marginValue + 0.5f;
		Vector3 spherePosition = this.transform.position + (this.controller.height - this.controller.radius) * Vector3.up;
		// Sphere cast from the upper sphere down past the feet by margin plus 0.5. On a hit, a
		// short ray refines the normal to the exact surface.
		hasHitBelow = Physics.SphereCast(spherePosition, this.controller.radius, -Vector3.up, out hitDown, distDown, Utils.playerContactMoveMask);
		if(hasHitBelow)
		{
			Physics.Raycast(hitDown.point + 0.1f * hitDown.normal, -hitDown.normal, out hitDown, 0.2f, Utils.playerContactMoveMask);
			Debug.DrawRay(hitDown.point, hitDown.normal, Color.magenta, 10.0f);
		}

		// Update gravity
		Vector3 localGravity = Physics.gravity;
		if(this.lastWallFrame.contact)
		{
			// Removes the gravity component along the surface normal, leaving only the downhill
			// part.
			localGravity = localGravity - Vector3.Dot(Physics.gravity, hitDown.normal) * hitDown.normal;
		}
		this.moveDirection = this.moveDirection + localGravity * Time.deltaTime;
		
		// If the wall is steep
		if(hasHitBelow && !this.IsWalkable(hitDown.normal))
		{
			Vector3 cameraRightProj = new Vector3(this.mainCamera.transform.right.x, 0.0f, this.mainCamera.transform.right.z);
			// The steering sign is matched to the camera's right, so the horizontal stick moves
			// the character left or right on screen whichever side of the slope the camera is on.
			float inputMove = -horizontal * Mathf.Sign(Vector3.Dot(cameraRightProj, this.lastContactFrame.right));
			
			Vector3 horizontalNormal = Vector3.Cross(Vector3.up, hitDown.normal);
			horizontalNormal.Normalize();
			
			// Sideways speed along the slope's horizontal tangent is taken out, nudged by 0.3 per
			// step of input, clamped to 30% of the remaining speed, then eased toward zero. At
			// speed 10 the cap is 3, and with deltaTime 0.02 a value of 2.3 decays to about 2.21.
			float offsetMove = Vector3.Dot(horizontalNormal, this.moveDirection);
			this.moveDirection = this.moveDirection - offsetMove * horizontalNormal;
			float maxMove = moveDirection.magnitude * 0.3f;
			offsetMove += inputMove * 0.3f;
			offsetMove = Mathf.Clamp(offsetMove, -maxMove, maxMove);
			offsetMove = Mathf.Lerp(offsetMove, 0f, 2f * Time.deltaTime);
			
			this.moveDirection = this.moveDirection + horizontalNormal * offsetMove;
		}

		// Limit move speed
		if(this.moveDirection.magnitude > this.slidePower)
		{
			this.moveDirection = this.moveDirection.normalized * this.slidePower;
		}
		
		Debug.Log("move " + this.moveDirection  + " " + this.moveDirection.magnitude);
		
		this.SetRunSmokeRate(this.runSpeed * 0.5f);
		
		// If slide to fast fov change
		if(moveDirection.magnitude > 0.75f * slidePower && Time.time - timeAtStateStart > 0.5f)
		{
			// Widens the camera once speed passes 15, three quarters of slidePower, after the
			// first 0.5 s.
			Camera.main.GetComponent<MouseCameraControl>().SetFov(85f, 0.1f);
		}
		
		// Orient the character
		this.CharacterSmoothOrient(this.moveDirection);
		
		// Call character controller
		this.CharacterMove(this.moveDirection * Time.deltaTime);
		
		// Transition
		if(hasHitBelow && this.enableJump && jump && Time.time - this.timeAtStateStart > this.timeBeforeJump)
		{
			// Exits: jump while on the slope; Landing if the slide lasted over 0.3 s, otherwise
			// Run; a plain fall after 0.5 s with no surface below.
			this.SetJumpState(this.moveDirection);
		}
		else if(this.RunTransition(this.transform.position))
		{
			if(Time.time - this.timeAtStateStart > 0.30f)
			{
				this.SetLandingState();
			}
			else
			{
				this.SetRunState();
			}
		}
		else if(this.timeInAir > this.timeInAirBeforeJump && !hasHitBelow)
		{
			Debug.Log("Fall Jump");
			this.SetJumpState(this.moveDirection, false);
		}
	}
	
	// Climb Wait substate function
	private void ClimbWait(float vertical, float horizontal, bool jump)
	{
		// Reads one step of climb input and picks a target. Inputs beyond 0.5 snap to ±1, and
		// horizontal wins over vertical. Candidates are tried in order: jump off, drop to ground
		// below, stop under a roof, inside corner, same wall one or half a step on, outside
		// corner, ledge get-up. The first that passes fills the climb target, sets a ClimbState
		// and disables the controller for ClimbMove.
		Vector3 direction = new Vector3(0.0f, 0.0f, 0.0f);
		float localDistanceToWall = controller.radius;
		
		// If no input
		if(Math.Abs(horizontal) < 0.5f && Math.Abs(vertical) < 0.5f && !jump)
		{
			// With no input the character keeps hanging and the move animations stop.
			this.animator.SetBool("IsClimbMoving", false);
			this.animator.SetBool("IsClimbMovingRight", false);
			this.animator.SetBool("IsClimbMovingLeft", false);
			return;
		}
		else // input only in one direction
		{
			if(Mathf.Abs(horizontal) > 0.5f) horizontal = Mathf.Sign(horizontal);
			if(Mathf.Abs(vertical) > 0.5f) vertical = Mathf.Sign(vertical);
			
			if(horizontal > 0)
			{
				// direction is one climbJump step (0.5) along the chosen axis of the root.
				direction = climbJump * this.transform.right;
				animator.SetBool("IsClimbMoving", false);
				animator.SetBool("IsClimbMovingLeft", false);
				vertical = 0;
			}
			else if(horizontal < 0)
			{
				direction = -climbJump * this.transform.right;
				animator.SetBool("IsClimbMoving", false);
				animator.SetBool("IsClimbMovingRight", false);
				vertical = 0;
			}
			else if(vertical > 0)
			{
				direction = climbJump * this.transform.up;
				animator.SetBool("IsClimbMovingRight", false);
				animator.SetBool("IsClimbMovingLeft", false);
			}
			else if(vertical < 0)
			{
				direction = -climbJump * this.transform.up;
				animator.SetBool("IsClimbMovingRight", false);
				animator.SetBool("IsClimbMovingLeft", false);
			}
		}
		
		// If valid input
		this.climbStartPoint = this.transform.position;
		this.climbStartNormal = -this.transform.Find("hero").forward;
		this.climbStartTime = Time.time;
		
		// Compte sizeband
		float localBandwith = (this.controller.height - this.controller.radius) * this.backSlopeCoeff;
		float localBandwith2 = (this.controller.height - this.controller.radius) * this.frontSlopeCoeff;
		
		// Jump to another wall
		Vector3 safePos;
		// Jump off: a back-out position must exist. The mesh is levelled and the Jump sub-state
		// slides there, after which ClimbMove enters Jump with zero velocity.
		if(enableJump && jump)
		{
			if(!this.GetBackSafePosition(this.transform.position, out safePos))
			{
				return;
			}
			this.lastContactFrame = new Frame();
			this.ComputeContactFrame(this.climbStartPoint, this.climbStartNormal, out lastContactFrame);
			
			Vector3 euler = this.meshTransform.rotation.eulerAngles;
			Quaternion orient = Quaternion.Euler(0f, euler.y, 0f);
			this.meshTransform.rotation = orient;
			animator.SetBool("IsClimbMoving", false);
			animator.SetBool("IsClimbMovingRight", false);
			animator.SetBool("IsClimbMovingLeft", false);
			animator.SetBool("IsJumping", true);

			this.climbObjectiveNormal = -this.transform.forward;
			this.climbObjectivePoint = safePos;
			this.climbState = ClimbState.Jump;
			this.controller.enabled = false;	
		}
		// Get up
		else if(vertical < 0 && this.GroundBelow(this.transform.position, out safePos))
		{
			// Pressing down with ground within reach below uses the GetUp sub-state, which ends in
			// Run with a crouch at the lower spot.
			this.climbObjectiveNormal = -this.transform.forward;
			this.climbObjectivePoint = safePos;
			this.climbState = ClimbState.GetUp;
			this.animator.SetBool("IsClimbMoving", false);
			this.controller.enabled = false;
		}
		else if(vertical > 0 && this.RoofAboveHead(this.transform.position))
		{
			// Pressing up under a roof does nothing.
			animator.SetBool("IsClimbMoving", false);
			return;
		}
		// Horizontal movement
		else if( horizontal != 0 
				 && this.CheckFinalClimbPosition(this.transform.position, horizontal * this.transform.right, out this.climbObjectivePoint, out this.climbObjectiveNormal) )
		{
			// Rays cast sideways find a wall turning toward the character, an inside corner.
			this.climbState = ClimbState.Move;
			if(horizontal > 0f) animator.SetBool("IsClimbMovingRight", true);
			else if (horizontal < 0f) animator.SetBool("IsClimbMovingLeft", true);
			this.controller.enabled = false;
		}
		// Same normal next surface
		else if(	this.CheckFinalClimbPosition(this.transform.position + direction, this.transform.forward, out this.climbObjectivePoint, out this.climbObjectiveNormal)
				 || this.CheckFinalClimbPosition(this.transform.position + direction/2f, this.transform.forward, out this.climbObjectivePoint, out this.climbObjectiveNormal) )
		{
			// Free path safety
			if(!Utils.CheckTrajectory(this.transform.position, this.transform.forward, this.climbObjectivePoint, Utils.playerClimbMask))
			{
				Debug.Log("Climb path in contact");
				return;
			}
			
			// Reached when the same wall continues one step, or half a step, further along
			// direction and the straight path there is clear.
			this.climbState = ClimbState.Move;
			if(vertical > 0 || vertical < 0) animator.SetBool("IsClimbMoving", true);
			else if(horizontal > 0f) animator.SetBool("IsClimbMovingRight", true);
			else if(horizontal < 0f) animator.SetBool("IsClimbMovingLeft", true);
			this.controller.enabled = false;
		}
		// offset1 normal next surface
		else if( (horizontal != 0
				 && this.CheckFinalClimbPosition(this.transform.position + (horizontal * this.transform.right * (climbJump + localDistanceToWall) + this.transform.forward * (localDistanceToWall * 2 + this.marginValue) ), -horizontal * this.transform.right, out this.climbObjectivePoint, out this.climbObjectiveNormal))
				 || (horizontal != 0
				 && this.CheckFinalClimbPosition(this.transform.position + (horizontal * this.transform.right * (climbJump + localDistanceToWall) + this.transform.forward * (localDistanceToWall * 2 + this.marginValue - localBandwith) ), -horizontal * this.transform.right, out this.climbObjectivePoint, out this.climbObjectiveNormal))
				 || (horizontal != 0
				 && this.CheckFinalClimbPosition(this.transform.position + (horizontal * this.transform.right * (climbJump + localDistanceToWall) + this.transform.forward * (localDistanceToWall * 2 + this.marginValue + localBandwith2) ), -horizontal * this.transform.right, out this.climbObjectivePoint, out this.climbObjectiveNormal)) )
		{
			// Free path safety
			if(!Utils.CheckTrajectory(this.transform.position, this.transform.forward, this.climbObjectivePoint, Utils.playerClimbMask))
			{
				Debug.Log("Climb path in contact");
				return;
			}
			
			// Outside corner: the probe starts past the edge (one step plus a radius sideways, two
			// radii plus margin forward, then minus or plus the lean band) and casts back across,
			// finding the wall around the corner.
			this.climbState = ClimbState.Move;
			if(horizontal > 0f) animator.SetBool("IsClimbMovingRight", true);
			else if (horizontal < 0f) animator.SetBool("IsClimbMovingLeft", true);
			this.controller.enabled = false;
		}
		// Getup
		else if(vertical > 0 && this.GroundAbove(this.transform.position, out climbObjectivePoint))
		{
		    // Ledge get-up: ground above must be reachable along a clear path at mid-height. GetUp
		    // ends in Run with a crouch.
		    if(!Utils.CheckTrajectory(this.transform.position + this.controller.height * 0.5f * Vector3.up, this.meshTransform.forward, climbObjectivePoint + controller.height * 0.5f * Vector3.up, Utils.playerClimbMask))
			{
				Debug.Log("Getup path in contact");
				return;
			}
			this.climbObjectiveNormal = -this.transform.forward;
			this.climbState = ClimbState.GetUp;
			this.controller.enabled = false;
			animator.SetBool("IsClimbMoving", false);
			animator.SetBool("IsClimbing", false);
			animator.SetBool("IsCrouching", true);
		}
		// Fall
		else
		{
			// Nothing found: the character stays on the wall and the move animations stop.
			Debug.Log("Noooo");
			this.animator.SetBool("IsClimbMoving", false);
			this.animator.SetBool("IsClimbMovingRight", false);
			this.animator.SetBool("IsClimbMovingLeft", false);
		}
	}

	// Slerp to target substate function
	private void ClimbMove()
	{
		// Interpolates from start to target over timeClimbStep: u = elapsed / 0.125, so 0.05 s in
		// gives u = 0.4. The root slerps between flattened facings (yaw only), while the mesh
		// slerps between the full wall normals so it leans with the wall. Position moves linearly.
		// At u = 1 the controller is re-enabled and the sub-state decides what follows.
		float u = (Time.time - climbStartTime) / timeClimbStep;
		u = Mathf.Clamp(u, 0, 1f);
		
		// Computing move
		Vector3 tmpNormal = new Vector3(climbObjectiveNormal.x, 0f, climbObjectiveNormal.z);
		tmpNormal.Normalize();
		Vector3 tmpClimbStartNormal = new Vector3(climbStartNormal.x, 0f, climbStartNormal.z);
		tmpClimbStartNormal.Normalize();
		
		Quaternion slerpStart = Quaternion.LookRotation(-tmpClimbStartNormal, Vector3.up);
		Quaternion slerpEnd = Quaternion.LookRotation(-tmpNormal, Vector3.up);
		this.transform.rotation = Quaternion.Slerp(slerpStart, slerpEnd, u);
		
		Quaternion meshSlerpStart = Quaternion.LookRotation(-climbStartNormal, Vector3.up);
		Quaternion meshSlerpEnd = Quaternion.LookRotation(-climbObjectiveNormal, Vector3.up);
		this.meshTransform.rotation = Quaternion.Slerp(meshSlerpStart, meshSlerpEnd, u);
		
		this.transform.position = climbStartPoint + (climbObjectivePoint-climbStartPoint) * u;
		
		// End condition
		if(u >= 1f)
		{
			this.controller.enabled = true;
			if(this.climbState == ClimbState.Move)
			{
				this.climbState = ClimbState.Wait;
			}
			else if(this.climbState == ClimbState.Jump)
			{
				// Jump without impulse keeps moveDirection, which Climb zeroes, so the fall starts
				// from rest.
				this.SetJumpState(Vector3.zero, false);
			}
			else
			{
				this.SetRunState();
				this.Crouch();
			}
		}
	}

	// Climb state function
	private void Climb(float vertical, float horizontal, bool jump)
	{
		// Fall off cliff test
		SaveData.hero.climbForce -= Time.deltaTime;
		// Climb force drains one unit per second. When it runs out while hanging, the character
		// lets go backward: an eject without impulse gives velocity -forward, with the root's zero
		// vertical part, and 0.5 s before normal falling. An interpolation already running
		// finishes first. Velocity is held at zero while climbing.
		if(SaveData.hero.climbForce <= 0)
		{
			SaveData.hero.climbForce = 0;
			if(this.climbState == ClimbState.Wait)
			{
				this.animator.SetBool("IsClimbMoving", false);
				this.animator.SetBool("IsClimbMovingRight", false);
				this.animator.SetBool("IsClimbMovingLeft", false);
				this.meshTransform.rotation = Quaternion.LookRotation(this.transform.forward, Vector3.up);
				this.SetEjectState(-this.transform.forward, false, 0.5f);
				return;
			}
		}
		
		if(this.climbState == ClimbState.Wait)
		{
			this.ClimbWait(vertical, horizontal, jump);
		}
		else
		{
			this.ClimbMove();
		}
		this.moveDirection = Vector3.zero;
	}
	
	// Grappling
	private void Grappling()
	{
		// Pulls the character along a straight line at 50 units per second: u = elapsed × 50 /
		// length, so a 10-unit pull takes 0.2 s. The mesh points along the line (Slerp with 1 sets
		// it directly), and the rope runs from the right hand to the target plus eye height. At
		// the end the character enters Climb at the target.
		Vector3 direction = this.climbObjectivePoint - this.climbStartPoint;
		float length = direction.magnitude;
		// In m/s
		float grappleSpeed = 50.0f;
		float u = (Time.time - climbStartTime) * grappleSpeed / length;
		u = Mathf.Clamp(u, 0, 1f);
		
		// Computing move
		Vector3 dirNormalized = direction.normalized;
		
		Vector3 right = Vector3.Cross(Vector3.up, dirNormalized);
		Vector3 up = Vector3.Cross(dirNormalized, right);
		
		Quaternion rotationTemp = Quaternion.LookRotation(dirNormalized, up);
		this.meshTransform.rotation = Quaternion.Slerp(this.meshTransform.rotation, rotationTemp, 1);
		
		this.transform.position = climbStartPoint + (climbObjectivePoint-climbStartPoint) * u;
		
		// Display line
		this.lineRenderer.enabled = true;
		lineRenderer.SetPosition(0, this.rightHandTransform.position);
		lineRenderer.SetPosition(1, this.climbObjectivePoint + eyePosition);
		lineRenderer.SetColors(Color.magenta, Color.blue);
		lineRenderer.SetVertexCount(2);
		lineRenderer.SetWidth(0.1f, 0.1f);
		
		// End condition
		if(u >= 1f)
		{
			this.controller.enabled = true;
			SetClimbingState(climbObjectivePoint, climbObjectiveNormal);
		}
	}

	// Jump state function
	private void Jump(float vertical, float horizontal)
	{
		// Air control: horizontal velocity blends from its current value toward runSpeed × input,
		// using the elapsed state time as the factor, and reaches full control after 1 s. Example:
		// 0.25 s in, current (5, 0, 0) and input (0, 0, 1) give (3.75, 0, 1.25). Without input the
		// current direction is kept.
		Vector3 localInputDirection = GetDirectionFromCamera(vertical, horizontal);
		
		Vector3 moveVector = new Vector3(this.moveDirection.x, 0f, this.moveDirection.z);
		
		if(localInputDirection.magnitude == 0.0f)
		{
			localInputDirection = moveVector / runSpeed;
		}
		
		float jumpFactor = Time.time - this.timeAtStateStart;
		if(jumpFactor <= 1.0f)
		{
			moveVector = Vector3.Lerp(moveVector, this.runSpeed * localInputDirection, jumpFactor);
		}
		else
		{
			moveVector = this.runSpeed * localInputDirection;
		}
		
		// contactFlags come from the previous move; hitting a ceiling zeroes all velocity so the
		// rise stops.
		if((contactFlags & CollisionFlags.Above) != 0)
		{
			this.moveDirection = Vector3.zero;
		}
		else
		{
			this.moveDirection = new Vector3(0.0f, this.moveDirection.y, 0.0f);
		}
		
		this.moveDirection = this.moveDirection + Physics.gravity * Time.deltaTime;
		this.moveDirection = this.moveDirection + moveVector;
		
		this.CharacterSmoothOrient(this.moveDirection);
		// Call character controller
		this.CharacterMove(this.moveDirection * Time.deltaTime);
		
		Debug.Log("jump " + (Time.time - this.timeAtStateStart) + " s - " + this.moveDirection.y);
		// Exit order: grab a climbable wall first; then ground, choosing Landing after 1.5 s
		// airborne or when falling faster than 10, otherwise Run; then slide.
		if(this.ClimbTransition(this.transform.position, this.transform.forward, out this.climbObjectivePoint, out this.climbObjectiveNormal))
		{
			this.SetClimbingState(climbObjectivePoint, this.climbObjectiveNormal);
		}
		else if(this.RunTransition(this.transform.position))
		{
			if(Time.time - this.timeAtStateStart > 1.5f || this.moveDirection.y < -10.0f)
			{
				this.SetLandingState();
			}
			else
			{
				this.SetRunState();
			}
		}
		else if(this.SlideTransition(this.transform.position))
		{
			this.SetSlideState();
		}
	}
	
	// Landing state function
	private void Landing()
	{
		// Holds still for 0.8 s; only the crouch animation follows Block.
		this.timeSinceLanding += Time.deltaTime;
		this.moveDirection = Vector3.zero;
		
		this.animator.SetBool("IsCrouching", Input.GetButton("Block"));
		
		this.CharacterSmoothOrient(moveDirection);
		// Call character controller
		CollisionFlags contactFlags = this.CharacterMove(this.moveDirection * Time.deltaTime);
		
		if(this.timeSinceLanding > 0.8f)
		{
			this.SetRunState();
		}
	}
	
	// Eject state function
	private void Eject()
	{
		// Update gravity
		this.moveDirection = this.moveDirection + Physics.gravity * Time.deltaTime;
		
		// Orient the character
		this.CharacterSmoothOrient(this.moveDirection);
		
		// Call character controller
		this.CharacterMove(this.moveDirection * Time.deltaTime);
		
		// Transition
		if(this.ClimbTransition(this.transform.position, this.transform.forward, out this.climbObjectivePoint, out this.climbObjectiveNormal))
		{
			// Eject is a ballistic knock-off with gravity and no input. On contact it exits to
			// Climb, Run or Slide; otherwise it falls into Jump once stunnedTime seconds have
			// passed, keeping the current velocity.
			this.SetClimbingState(this.climbObjectivePoint, this.climbObjectiveNormal);
		}
		else if(this.RunTransition(this.transform.position))
		{
			this.SetRunState();
		}
		else if(this.SlideTransition(this.transform.position))
		{
			this.SetSlideState();
		}
		else if(Time.time > this.timeAtStateStart + this.stunnedTime)
		{
			this.SetJumpState(this.moveDirection, false);
		}
	}

	// Slash state substate function
	private void Slash()
	{
		// Staff attack. The staff is forced into the hand, and the character lunges toward
		// autoAimPosition at twice the remaining horizontal distance per second (2 away gives 4)
		// until within 0.05. The hitbox is sized from AttackNumber, and the rising edge of the
		// animator's AttackEnd ends the swing, chaining into a queued one.
		if(this.selectedItem != ItemName.Bo)
		{
			this.HideHeldItem(this.selectedItem);
			this.selectedItem = ItemName.Bo;
			this.ShowHeldItem(this.selectedItem);
		}
		// Grounded swings start from rest; gravity still builds while airborne.
		if(this.lastUnderFrame.contact)
		{
			this.moveDirection = Vector3.zero;
		}
		
		// Compute direction
		Vector3 localAutoAimDirecton = new Vector3(this.autoAimDirection.x, 0.0f, this.autoAimDirection.z);
		this.SetRunSmokeRate(this.autoAimDirection.magnitude);
		localAutoAimDirecton.Normalize();
		
		Vector3 localInputDirection = this.CorrectDirection(localAutoAimDirecton);
		
		Vector3 distanceToGo = this.transform.position - this.autoAimPosition;
		distanceToGo = distanceToGo - distanceToGo.y * Vector3.up;
		if(distanceToGo.magnitude > 0.05f)
		{
			this.moveDirection = distanceToGo.magnitude * 2 * localInputDirection + this.moveDirection.y * Vector3.up;
		}
		else
		{
			this.moveDirection = new Vector3(0.0f, this.moveDirection.y, 0.0f);
		}
		
		this.moveDirection = this.moveDirection + Physics.gravity * Time.deltaTime;
		
		this.CharacterSmoothOrient(localAutoAimDirecton);
		
		// Call character controller
		this.CharacterMove(this.moveDirection * Time.deltaTime);
		
		// The charged attack (100) gets a box of (1, 2.5, 1), impact 6, damage 5, and trails on
		// every MeleeWeaponTrail child. Normal swings get a (0.6, 1.2, 0.6) box, impact 3, and
		// damage equal to the combo count. Trails emit while the AttackHitR curve is positive.
		if(animator.GetInteger("AttackNumber") == 100)
		{
			this.heldItem[(int)ItemName.Bo].GetComponent<BoxCollider>().size = new Vector3(1.0f, 2.5f, 1.0f);
			this.heldItem[(int)ItemName.Bo].GetComponent<Weapon>().impactPower = 6.0f;	
			this.heldItem[(int)ItemName.Bo].GetComponent<Weapon>().damage = 5;
			MeleeWeaponTrail [] meleeWeaponTrails = heldItem[(int)ItemName.Bo].GetComponentsInChildren<MeleeWeaponTrail>();
			foreach(MeleeWeaponTrail w in meleeWeaponTrails)
			{
				w.Emit = (animator.GetFloat("AttackHitR") > 0);
			}
		}
		else
		{
		    this.heldItem[(int)ItemName.Bo].GetComponent<BoxCollider>().size = new Vector3(0.6f, 1.2f, 0.6f);
		    this.heldItem[(int)ItemName.Bo].GetComponent<Weapon>().impactPower = 3;
		    this.heldItem[(int)ItemName.Bo].GetComponent<Weapon>().damage = animator.GetInteger("AttackNumber");
		    this.heldItem[(int)ItemName.Bo].GetComponent<MeleeWeaponTrail>().Emit = (animator.GetFloat("AttackHitR") > 0);	
		}
		
		// lastAttackEnd makes this fire once per swing, when AttackEnd goes from not positive to
		// positive.
		if(this.animator.GetFloat("AttackEnd") > 0.0f && lastAttackEnd <= 0.0f)
		{
			MeleeWeaponTrail [] meleeweapontrail = heldItem[(int)ItemName.Bo].GetComponentsInChildren<MeleeWeaponTrail>();
			foreach(MeleeWeaponTrail w in meleeweapontrail)
			{
				w.Emit = false;
			}
			Debug.Log(Time.time + " End Attack");
			if(this.nextSlash)
			{
				this.SetSlashState();
			}
			else
			{
				this.SetRunState();
			}
		}
		this.lastAttackEnd = this.animator.GetFloat("AttackEnd");
	}
	
	// Stunned state function
	private void Stunned()
	{
		// Update gravity
		if(this.lastUnderFrame.contact && this.moveDirection.y <= 0.0f)
		{
			// Knockback fall: it stops once touching an up-facing surface while not rising,
			// otherwise gravity applies. The body turns against the direction of travel. After
			// stunnedDelay it returns to Run while alive; at exactly zero life the sleeping
			// animation is set and the state is kept.
			this.moveDirection = Vector3.zero;
		}
		else
		{
			this.moveDirection = this.moveDirection + Physics.gravity * Time.deltaTime;
		}
		// Orient the character
		this.CharacterMove(this.moveDirection * Time.deltaTime);
		this.CharacterSmoothOrient(-this.moveDirection);
		// Transition
		if(Time.time > this.stunnedTime + this.stunnedDelay	&& SaveData.hero.life > 0.0f)
		{
			this.SetRunState();
		}
		else if(SaveData.hero.life == 0.0f)
		{
			this.animator.SetBool("IsSleeping", true);
		}
	}
	
	// Swim state function
	private void Swim(bool jump, float verticalRaw, float horizontalRaw)
	{
		// Update gravity
		if(lastUnderFrame.contact)
		{
			// Water physics around swimRef. Support below stops all movement; otherwise only
			// vertical speed carries over from the last step.
			moveDirection = Vector3.zero;
		}
		else
		{
			moveDirection = new Vector3(0, moveDirection.y, 0);
		}
		
		
		
		float waterdepth = transform.position.y - (swimRef.y - 0.45f);
		if(waterdepth < -2.0f){
			moveDirection = Vector3.up * 0.5f;
		}
		// Losing the swim ability mid-swim plays the drown effects once, then ignores input and
		// jump.
		if(!SaveData.hero.swimEnabled)
		{
			if(!this.hasDrown)
			{
				this.hasDrown = true;
				StartCoroutine(Utils.BackUp());
				Utils.Instantiate("Prefabs/Effects/Particles/bubbles", new Vector3(transform.position.x, swimRef.y, transform.position.z), Quaternion.identity);
			}
			this.inputDirection = Vector3.zero;
			jump = false;
		}
		float floating = 4f/3f;
		waterdepth = Mathf.Clamp(waterdepth, -1f, 0f);
		this.moveDirection = this.moveDirection + Physics.gravity * Time.deltaTime;
		
		if(Time.time - timeAtStateStart > 0.2f)
		{
			this.moveDirection = this.moveDirection + Physics.gravity * Time.deltaTime * (floating * waterdepth);
			this.moveDirection *= 0.93f;
		}
		
		if(Time.time - timeAtStateStart > timeBeforeForceRefill)
		{
			SaveData.hero.climbForce += climbForceReloadSpeed * Time.deltaTime;
			if(SaveData.hero.climbForce > SaveData.hero.climbForceMax)
			{
				SaveData.hero.climbForce = SaveData.hero.climbForceMax;
			}
		}

		bool isSwimming = !(verticalRaw == 0f && horizontalRaw == 0f && this.inputDirection.magnitude <= 0.35f);
		this.animator.SetBool("IsSwimming", isSwimming);
		// The swim stroke timer restarts every 0.8 s while moving.
		this.timeSinceLastSwimSound += Time.deltaTime;
		if(isSwimming && timeSinceLastSwimSound > 0.8f)
		{
			timeSinceLastSwimSound = 0.0f;
		}
		
		// Update gravity
		this.moveDirection = this.moveDirection + this.swimSpeed * this.inputDirection;
		
		// Orient the character
		this.CharacterSmoothOrient(inputDirection);
		
		// Call character controller
		this.CharacterMove(moveDirection * Time.deltaTime);
		// Transition
		if(enableJump && jump && (waterdepth > -0.9f && this.moveDirection.y >= -0.1f))
		{
			// Jumping out needs the body within 0.9 of the surface line and not sinking faster
			// than 0.1.
			this.SetJumpState(moveDirection);
		}

		// Ground contact ends swimming only once the character is less than 0.65 × height below
		// the reference, which is 1.04 when standing.
		if(RunTransition(this.transform.position))
		{
			if(transform.position.y > swimRef.y - controller.height * 0.65f)
			{
				this.SetRunState();
			}
		}
	}
	
	// Drown state function
	private void Drown(bool jump)
	{
		// Plays bubbles and starts Utils.BackUp once, then sinks with gravity until one body
		// height below the reference, where it stops. Position is changed directly, so no
		// controller collision applies here.
		if(!this.hasDrown)
		{
			this.hasDrown = true;
			StartCoroutine(Utils.BackUp());
			Utils.Instantiate("Prefabs/Effects/Particles/bubbles", new Vector3(transform.position.x, swimRef.y, transform.position.z), Quaternion.identity);
		}
		
		// Update gravity
		if(transform.position.y > swimRef.y - controller.height)
		{
			moveDirection = new Vector3(0f, moveDirection.y, 0f);
			this.moveDirection = this.moveDirection + Physics.gravity * Time.deltaTime;
		}
		else
		{
			moveDirection = Vector3.zero;
		}
		
		// Orient the character
		this.CharacterSmoothOrient(Vector3.zero);
		
		this.transform.position = this.transform.position + moveDirection * Time.deltaTime;
	}
	
	// Turtle state function
	private void Turtle(bool jump, float verticalRaw, float horizontalRaw)
	{
		// Transition to crouch
		this.animator.SetBool("IsCrouching", Input.GetButton("Block") || Input.GetButton("Jump"));
		
		// Orient the character
		Vector3 orientDirection = this.inputDirection;
		// The turtle carries the character through parenting, so only facing and the crouch
		// animation update; crouch follows Block or Jump held.
		if(this.animator.GetInteger("IsAimingNb") != 0 || this.animator.GetBool("IsFightIdle"))
		{
			orientDirection = this.GetCurrentTargetPosition() - this.transform.position;
			orientDirection = orientDirection - orientDirection.y * Vector3.up;
		}
		this.CharacterSmoothOrient(orientDirection);
	}
	
	// Move function
	private void Move(float vertical, float horizontal, float verticalRaw, float horizontalRaw, bool jumpDown, bool jump)
	{
		// Per-step dispatcher, called from FixedUpdate with zeros when input is off. Timers
		// advance first and inputDirection is rebuilt from the camera, then the handler for the
		// current state runs. Climb gets raw axes and the buffered jump press; Run, Slide and Swim
		// get the held jump button. Afterwards the teleport check runs and WaterContact receives
		// the final state and velocity.
		this.timeSinceLastSlash += Time.deltaTime;
		this.timeSinceLastGround += Time.deltaTime;
		
		this.inputDirection = this.GetDirectionFromCamera(vertical, horizontal);
		
		// Check state and call the corrects functions
		if(this.state == State.Slide)
		{
			this.Slide(horizontal, jump);
		}
		else if(this.state == State.Run)
		{
			this.Run(verticalRaw, horizontalRaw, jump);
		}
		else if(this.state == State.Jump)
		{
			this.Jump(vertical, horizontal);
		}
		else if(this.state == State.Eject)
		{
			this.Eject();
		}
		else if(this.state == State.Climb)
		{
			this.Climb(verticalRaw, horizontalRaw, jumpDown);
		}
		else if(this.state == State.Graple)
		{
			this.Grappling();
		}
		else if(this.state == State.Slash)
		{
			this.Slash();
		}
		else if(this.state == State.Stunned)
		{
			this.Stunned();
		}
		else if(this.state == State.Swim)
		{
			this.Swim(jump, verticalRaw, horizontalRaw);
		}
		else if(this.state == State.Drown)
		{
			this.Drown(jump);
		}
		else if(this.state == State.Turtle)
		{
			this.Turtle(jump, verticalRaw, horizontalRaw);
		}
		else if(this.state == State.Landing)
		{
			this.Landing();
		}
		TeleportUtils.CheckTeleport();
		this.waterContact.SetParams(this.state == State.Run, this.state == State.Jump, this.moveDirection, this.inputDirection.magnitude);
	}
	
	// Context action function
	private void ContextualAction()
	{
		// Runs the action chosen by OnTriggerStay when Fire1 is pressed. The primary item's charge
		// timer is reset first.
		Debug.Log("Contextual Action!");
		
		this.timeSinceDown[(int)SaveData.controls.primary] = 0.0f;
		if(this.action == Action.Save)
		{
			Debug.Log("Run Save Menu");
			// The story flag is written before the menu opens.
			if(!SaveData.story.ContainsKey("firstSaveDone"))
			{
				SaveData.story.Add("firstSaveDone", "Done");
			}
			MenuManager.Get().RunSaveMenu();
		}
		if(this.action == Action.Speak)
		{
			// Talking starts the NPC and sets speaking, so Run turns toward it.
			NPC npc = actionObject.transform.parent.gameObject.GetComponent<NPC>();
			npc.Speak();
			npc.TrackPlayer();
			this.speaking = true;
		}
		if(this.action == Action.Look)
		{
			Text tex = actionObject.transform.parent.gameObject.GetComponent<Text>();
			tex.Look();
		}
		if(this.action == Action.OpenDoor)
		{
			Door door = actionObject.GetComponent<Door>();
			// A door with a switch only plays a message; it has to be opened through its switch.
			if(door.HasSwitch())
			{
				MasterManager.Get().GetComponent<DialogPlayer>().Play("closedDoor");
			}
			else
			{
				door.Open();
			}
		}
		if(this.action == Action.OpenSwitch)
		{
			Switch sw = actionObject.GetComponent<Switch>();
			// A switch opens when its key is empty or the story holds key + "Found"; otherwise a
			// message plays.
			if(sw.key == String.Empty || SaveData.story.ContainsKey(sw.key + "Found") )
			{
				sw.Open();
			}
			else
			{
				MasterManager.Get().GetComponent<DialogPlayer>().Play("keySwitch");
			}
		}
		if(this.action == Action.OpenChest)
		{
			Chest chest = actionObject.transform.parent.gameObject.GetComponent<Chest>();
			// Only a chest with an empty key opens here.
			if(chest.key == String.Empty)
			{
				chest.Open();
			}
		}
		
		// While riding a turtle the action jumps off with half of the turtle's velocity; while
		// swimming at a spawn spot it summons the turtle.
		if(this.action == Action.Swim)
		{
			SetJumpState( Utils.GetTopParent(gameObject).GetComponent<TurtleControl>().GetMoveDirection() / 2f );
		}
		
		if(this.action == Action.Turtle)
		{
			SetTurtleState(Vector3.zero);
		}
	}
	
	/// <summary>
	/// Aiming is allowed when standing still in Run, or when riding the turtle without crouching.
	/// </summary>
	private bool IsAimingEnabled()
	{
		return (state == State.Run && !animator.GetBool("IsRunning"))
			|| (state == State.Turtle && !animator.GetBool("IsCrouching"));
	}
	
	// Weapon ctions
	private void ActionYes(ItemName i)
	{
		// Called every Update frame while an item's button is held. Charge time grows only while
		// standing still and resets while running. The staff shows a charge pose after 0.2 s and
		// glows once past its charge time. Other items aim every frame, and are drawn with the
		// reticle once aiming is allowed and the button has been held over 0.1 s; otherwise they
		// are put away.
		if(this.IsCrouchMandatory(transform.position))
		{
			return;
		}
		
		if(!SaveData.hero.items[(int)i].enabled)
		{
			return;
		}
		
		if(!this.animator.GetBool("IsRunning"))
		{
			timeSinceDown[(int)i] += Time.deltaTime;
		}
		else
		{
			timeSinceDown[(int)i] = 0f;
		}
		
		
		if(i == ItemName.Bo)
		{
			timeSinceLastSlash = 0f;
			// AttackNumber 99 is the standing charge pose; running clears it.
			if(timeSinceDown[(int)i] > 0.2f && state == State.Run && !animator.GetBool("IsRunning"))
			{
				this.animator.SetInteger("AttackNumber", 99);
			}
			else if(this.animator.GetBool("IsRunning"))
			{
				this.animator.SetInteger("AttackNumber", 0);
			}
			
			if(this.timeSinceDown[(int)i] > SaveData.hero.items[(int)i].charge)
			{
				foreach(ParticleSystem p in heldItem[(int)ItemName.Bo].GetComponentsInChildren<ParticleSystem>())
				{
					p.enableEmission = true;
				}
			}
			else
			{
				foreach(ParticleSystem p in heldItem[(int)ItemName.Bo].GetComponentsInChildren<ParticleSystem>())
				{
					p.enableEmission = false;
				}
			}
		}
		
		if( ((int)i) > 0)
		{
			if(i != ItemName.Flute && i != ItemName.Bo)
			{
				this.Aim(i);
			}
			
			if(IsAimingEnabled() && this.timeSinceDown[(int)i] > 0.1f)
			{
				if(i != ItemName.Bo)
				{
					this.animator.SetInteger("IsAimingNb", (int)i);
				}
				else
				{
					this.animator.SetInteger("IsAimingNb", 0);
				}
				this.selectedItem = i;
				this.HideAllHeldItems();
				this.ShowHeldItem(i);
				if(i != ItemName.Bo && i != ItemName.Flute)
				{
					this.showTarget = true;
				}
				if(i == ItemName.Flute)
				{
					EnableNotes();
				}
			}
			else
			{
				this.animator.SetInteger("IsAimingNb", 0);
				if(i != ItemName.Bo)
				{
					this.HideHeldItem(i);
					this.selectedItem = ItemName.None;
				}
				this.showTarget = false;
				DisableNotes();
			}
		}
	}
	
	/// <summary>
	/// Called when the button is not held. Resets the charge and the staff glow, and deselects the
	/// item if it is the selected one with an enum value above 1. Clearing the aim direction stops
	/// ActionUp from firing with an old aim.
	/// </summary>
	public void ActionNo(ItemName i)
	{
		this.timeSinceDown[(int)i] = 0f;
		if(i == ItemName.Bo)
		{
			foreach(ParticleSystem p in heldItem[(int)ItemName.Bo].GetComponentsInChildren<ParticleSystem>())
			{
				p.enableEmission = false;
			}
		}
		if(i == this.selectedItem && (int)i > 1)
		{
			this.animator.SetInteger("IsAimingNb", 0);
			this.HideHeldItem(i);
			this.selectedItem = ItemName.None;
			this.showTarget = false;
			this.weapon2target = Vector3.zero;
			DisableNotes();
		}
	}
	
	/// <summary>
	/// A fresh press starts charging from zero, unless the character is forced to crouch.
	/// </summary>
	private void ActionDown(ItemName i)
	{
		if(this.IsCrouchMandatory(transform.position))
		{
			return;
		}
		this.timeSinceDown[(int)i] = 0f;
	}
	
	/// <summary>
	/// Button release. Staff: in Run, a charge longer than the item's charge time gives a mega
	/// attack, otherwise a slash; during a slash inside the AttackNext window it queues the next
	/// swing. Ranged items fire only while aiming is allowed, with ammo not 0, full charge and an
	/// aim direction. The grapple also needs a valid distance inside its range. The charge timer is
	/// then reset.
	/// </summary>
	private void ActionUp(ItemName i)
	{
		if(this.IsCrouchMandatory(transform.position))
		{
			return;
		}
		
		if(!SaveData.hero.items[(int)i].enabled)
		{
			return;
		}
		
		if(i == ItemName.Bo)
		{
			Debug.Log("actionUp & Bo " + timeSinceDown[(int)i]);
			if(state == State.Run && timeSinceDown[(int)i] > SaveData.hero.items[(int)i].charge)
			{
				this.SetMegaAttackState();
			}
			else if(state == State.Run)
			{
				SetSlashState();
			}
			else if(state == State.Slash && animator.GetFloat("AttackNext") > 0)
			{
				SetNextSlash();
			}
		}
		else{
			if(!IsAimingEnabled())
			{
				return;
			}
			
			if(i == ItemName.Arrow
			   || i == ItemName.Stones
			   || i == ItemName.Bomb
			   || i == ItemName.RegenFruit)
			{
				// Each shot spawns the item prefab at the weapon, points it along weapon2target
				// with speed v0 and decrements ammo; from 1, the last shot leaves 0 and blocks
				// further shots.
				if(SaveData.hero.items[(int)i].ammo != 0
					&& timeSinceDown[(int)i] > SaveData.hero.items[(int)i].charge
					&& weapon2target != Vector3.zero)
				{
				
					GameObject shoot = Utils.Instantiate(SaveData.hero.items[(int)i].prefab, this.weapon, Quaternion.identity);
					TeleportUtils.AddToTeleportList(shoot);
					
					shoot.transform.LookAt(this.weapon + this.weapon2target);
					Debug.Log("w2t " + weapon2target);
					shoot.GetComponent<Projectile>().v0 = this.weapon2target * SaveData.hero.items[(int)i].v0;
					
					shoot.GetComponent<Projectile>().origin = this.gameObject;
					shoot.GetComponent<Projectile>().range = SaveData.hero.items[(int)i].range;
					
					SaveData.hero.items[(int)i].ammo--;
				}
			}
			else if(i == ItemName.Grapple
			   		&& weapon2target != Vector3.zero
			   		&& weaponDistance < SaveData.hero.items[(int)i].range 
			   		&& weaponDistance > 0f
			   		&& timeSinceDown[(int)i] > SaveData.hero.items[(int)i].charge)
						
			{
				SetGrapleState(targetPoint, targetNormal);
			}		
		}
		
		this.timeSinceDown[(int)i] = 0f;
	}
	
	// Main update function
	private void Update()
	{
		// Input and menu handling each frame; movement itself runs in FixedUpdate. Gates in order:
		// game state; cutscene, dialog or fade; menu toggles; play state; a 0.1 s settle after
		// play starts; then jump; then action buttons. Exactly one life point left blurs the
		// screen, and zero life eases time scale toward 0.25.
		if(SaveData.hero.life == 1f)
		{
			Camera.main.GetComponent<MouseCameraControl>().SetBlur(2f);
		}
		
		if(SaveData.hero.life == 0f)
		{
			Time.timeScale = Mathf.Lerp(Time.timeScale, 0.25f, Time.deltaTime * 4f);
		}
		
		// Buttons really pressed in game
		// Ensure clean buttons down when going to menu
		if(GameManager.GetGameState() != GameManager.GameState.Game || GameManager.GetInGameState() != GameManager.InGameState.Play)
		{
			// The DownDuringPlay flags are only set by presses seen during play, so a button held
			// over from a menu or dialog never acts in the game.
			fire1DownDuringPlay = false;
			fire2DownDuringPlay = false;
			fire3DownDuringPlay = false;
			jumpDownDuringPlay = false;
		}
		
		if(GameManager.GetGameState() != GameManager.GameState.Game)
		{
			return;
		}
		
		if((GameManager.GetInGameState() == GameManager.InGameState.Cutscene || GameManager.GetInGameState() == GameManager.InGameState.Dialog) || FadeScreenManager.Get().GetFactor() < 1f)
		{
			return;
		}
		
		if(Input.GetButtonDown("Weapon Menu"))
		{
			if(GameManager.GetInGameState() == GameManager.InGameState.Play)
			{	
				GameManager.SetWeaponMenuInGameState();
			}
			else if(GameManager.GetInGameState() == GameManager.InGameState.WeaponMenu)
			{
				GameManager.SetPlayInGameState();
			}
		}
		
		if(Input.GetButtonDown("Inventory") && SaveData.story.ContainsKey("linkFound"))
		{
			if(GameManager.GetInGameState() == GameManager.InGameState.Play)
			{	
				GameManager.SetLinkMenuInGameState();
			}
			else if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu)
			{
				GameManager.SetPlayInGameState();
			}
		}
		
		if(Input.GetKeyDown(KeyCode.Escape) && SaveData.story.ContainsKey("linkFound") && GameManager.GetInGameState() == GameManager.InGameState.LinkMenu){
			GameManager.SetPlayInGameState();
		}
		
		if(GameManager.GetInGameState() != GameManager.InGameState.Play)
		{
			return;
		}
		
		if(GameManager.timeSincePlay < 0.1f || !this.enableInput)
		{
			return;
		}
		
		// Store button down
		// Jump button
		if(Input.GetButtonDown("Jump"))
		{
			// jumpDown buffers the press until the next FixedUpdate, which clears it after Move,
			// so a press between physics steps is not lost.
			jumpDownDuringPlay = true;
			jumpDown = true;
		}
		// Jump is read before this gate, so disabling actions still allows jumping.
		if(!this.enableAct)
		{
			return;
		}
		// Action buttons
		if(Input.GetButtonDown("Fire1"))
		{
			fire1DownDuringPlay = true;
		}
		if(Input.GetButtonDown("Fire2"))
		{
			fire2DownDuringPlay = true;
		}
		if(Input.GetButtonDown("Fire3"))
		{
			fire3DownDuringPlay = true;
		}
		
		// Any non-positive life sends the player to the title menu.
		if(SaveData.hero.life <= 0)
		{
			SaveData.hero.life = 0;
			StoryManager.Get().LoadLevel("titleMenu");
		}
		// While swimming at a spot where a turtle can spawn, the action summons one; while riding,
		// the action becomes dismount.
		if(this.state == State.Swim && TurtleControl.IsSpawnable(transform.position))
		{
			this.action = Action.Turtle;
		}
		if(this.state == State.Turtle)
		{
			this.action = Action.Swim;
		}
		
		// Get weapon
		
		if(this.fire2DownDuringPlay && Input.GetButton("Fire2") && SaveData.controls.secondary != ItemName.None)
		{
			// Fire2 held uses the secondary item: the staff and a different tertiary item are
			// cancelled, the secondary charges and aims, and releasing Fire1 uses it. Fire3 does
			// the same for the tertiary item.
			this.ActionNo(ItemName.Bo);
			if(SaveData.controls.tertiary != SaveData.controls.secondary)
			{
				this.ActionNo(SaveData.controls.tertiary);
			}
			this.ActionYes(SaveData.controls.secondary);
			if(this.fire1DownDuringPlay && Input.GetButtonUp("Fire1"))
			{
				this.ActionUp(SaveData.controls.secondary);
			}
		}
		else if(this.fire3DownDuringPlay && Input.GetButton("Fire3") && SaveData.controls.tertiary != ItemName.None)
		{
			this.ActionNo(ItemName.Bo);
			if(SaveData.controls.tertiary != SaveData.controls.secondary)
			{
				this.ActionNo(SaveData.controls.secondary);
			}
			this.ActionYes(SaveData.controls.tertiary);
			if(this.fire1DownDuringPlay && Input.GetButtonUp("Fire1"))
			{
				this.ActionUp(SaveData.controls.tertiary);
			}
		}
		else
		{
			// No item button held: a Fire1 press runs a pending contextual action and consumes the
			// press, otherwise it starts a staff charge. Releasing Fire1 swings, and holding it
			// charges while no action is pending.
			this.ActionNo(SaveData.controls.secondary);
			this.ActionNo(SaveData.controls.tertiary);
			if(this.fire1DownDuringPlay && Input.GetButtonDown("Fire1") && this.action != Action.None)
			{
				this.fire1DownDuringPlay = false;
				this.ContextualAction();
			}
			else if(this.fire1DownDuringPlay && Input.GetButtonDown("Fire1"))
			{
				this.ActionDown(ItemName.Bo);
			}
			if(this.fire1DownDuringPlay && Input.GetButtonUp("Fire1"))
			{
				ActionUp(ItemName.Bo);
			}
			if(this.fire1DownDuringPlay && Input.GetButton("Fire1") && this.action == Action.None)
			{
				this.ActionYes(ItemName.Bo);
			}
			else
			{
				this.ActionNo(ItemName.Bo);
			}
		}
	}
	
	/// <summary>
	/// Physics step. It first carries the character with a moving platform, then skips everything
	/// during cutscenes. Move gets real input only in play with movement enabled; otherwise it gets
	/// zeros, so gravity and states still update. After moving it re-anchors the platform and
	/// refreshes auto-aim, the camera and the 3D markers.
	/// </summary>
	void FixedUpdate()
	{
		// A missing Unity object converts to false; in that case the manager is fetched again.
		if(this.controlManager == false)
		{
			Debug.Log("Alaaarm pas de controlManager!");
			this.controlManager = ControlManager.Get();
		}
		if(this.activePlatform && this.activePlatform.tag == "MovingPlatform")
		{
			// Platform displacement is where the saved local point lies now minus where it was
			// saved in world space. It is applied through the controller so collisions still
			// apply.
			Vector3 newGlobalPlatformPoint = this.activePlatform.TransformPoint(this.activeLocalPlatformPoint);
			Vector3 moveDistance = (newGlobalPlatformPoint - this.activeGlobalPlatformPoint);
			if(moveDistance != Vector3.zero && this.controller.enabled)
			{
				Debug.Log("Moving platform " + moveDistance.ToString("f6"));
				this.controller.Move(moveDistance);
			}
			this.lastPlatformVelocity = (newGlobalPlatformPoint - this.activeGlobalPlatformPoint) / Time.deltaTime;
			// Platform rotation since the last step. The FromToRotation term removes any part that
			// would tilt the character's up, leaving only turning around it.
			Quaternion tempNewRotation = this.activePlatform.rotation * this.activeLocalPlatformRotation;
			Quaternion newGlobalPlatformRotation = tempNewRotation * Quaternion.Inverse(this.activeGlobalPlatformRotation);

			newGlobalPlatformRotation = Quaternion.FromToRotation(newGlobalPlatformRotation * this.transform.up, this.transform.up) * newGlobalPlatformRotation; 
			
			this.transform.rotation =  newGlobalPlatformRotation * this.transform.rotation;
		}
		
		if(GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() == GameManager.InGameState.Cutscene)
		{
			return;
		}
		
		// Move the character
		
		if(GameManager.GetGameState() != GameManager.GameState.Game || this.enableInput == false)
		{
			Move(0, 0, 0, 0, false, false);
		}
		else if(GameManager.GetInGameState() != GameManager.InGameState.Play || controlManager == null)
		{
			Move(0, 0, 0, 0, false, false);
		}
		else if(this.enableMove)
		{
			Move(controlManager.GetVertical(), controlManager.GetHorizontal(), controlManager.GetVerticalRaw(), controlManager.GetHorizontalRaw(), jumpDown && this.jumpDownDuringPlay, Input.GetButton("Jump"));
		}
		else
		{
			Move(0, 0, 0, 0, false, false);
		}
		// The jump press is consumed even if Move did not use it.
		this.jumpDown = false;
		
		// Anchor saved after moving, for the next step's platform delta.
		if(this.activePlatform != null && this.activePlatform.tag == "MovingPlatform")
		{
			this.activeGlobalPlatformPoint = this.transform.position;
			this.activeLocalPlatformPoint = this.activePlatform.InverseTransformPoint(this.transform.position);
			this.activeGlobalPlatformRotation = this.transform.rotation;
			this.activeLocalPlatformRotation = Quaternion.Inverse(this.activePlatform.rotation) * this.transform.rotation;
		}
		
		this.autoAimTarget = this.FindAutoTarget(Input.GetAxis("Vertical"), Input.GetAxis("Horizontal"));
		
		// Update camera vars
		this.mainCamera.GetComponent<MouseCameraControl>().UpdateCamera();
		
		// Update 3D GUI
		Refresh3DGUI();
	}
	
	// Trigger capturing functions
	private void OnControllerColliderHit(ControllerColliderHit hit)
	{
		// Called by the controller for each contact during Move. A 0.2 ray from 0.1 outside the
		// reported point replaces normal, point and collider with the surface directly under it
		// when it hits. The contact is then classified: walkable becomes ground and the active
		// platform, climbable becomes wall, and any normal with y above 0.01 also counts as under,
		// so ground and up-facing walls both act as support.
		this.contactHits.Add(hit);
		this.lastContactHit = hit;
		Frame tempFrame = new Frame();
		Vector3 tempNormal = hit.normal;
		Vector3 tempPoint = hit.point;
		Collider tempCollider = hit.collider;
		RaycastHit tempHit;

		bool hitNear = Physics.Raycast(hit.point + 0.1f * hit.normal, -hit.normal, out tempHit, 0.2f, Utils.playerCollisionFrameMask);	
		if(hitNear)
		{
			tempNormal = tempHit.normal;
			tempPoint = tempHit.point;
			tempCollider = tempHit.collider;
		}
		Debug.DrawRay(tempPoint, tempNormal, Color.white, 3);
		Debug.DrawRay(tempPoint, tempNormal / 2.0f, Color.red, 3);
		
		this.ComputeContactFrame(tempPoint, tempNormal, out tempFrame);
		this.contactFrames.Add(tempFrame);
		this.lastContactFrame = tempFrame;
		this.nbContacts++;
		
		if(this.IsWalkable(tempNormal))
		{
			this.lastGroundFrame = tempFrame;
			this.lastGroundCollider = tempCollider;
			this.activePlatform = this.lastGroundCollider.transform;
		}
		else if(this.IsClimbable(tempNormal))
		{
			this.lastWallFrame = tempFrame;
			this.lastWallCollider = tempCollider;
		}
		if(tempNormal.y > 0.01f)
		{
			this.lastUnderFrame = tempFrame;
			this.lastUnderCollider = this.collider;
		}
	}
	
	private void OnCollisionEnter(Collision c)
	{
		if(Utils.GetGuard(c.gameObject) != null)
		{
			Debug.Log("Contact guard");
		}
	}
	
	/// <summary>
	/// Picks the contextual action from overlapping triggers, only in Run, in game and with actions
	/// enabled; otherwise the action is cleared. The first matching tag wins on each call, and a
	/// door does not replace a switch already selected. Water is checked in every state: sinking
	/// more than 1.28 below the water object's origin starts swimming unless already swimming or
	/// riding.
	/// </summary>
	private void OnTriggerStay(Collider other)
	{
		if(this.state != State.Run || GameManager.GetGameState() != GameManager.GameState.Game || this.enableAct == false)
		{
			this.action = Action.None;
		}
		else if(other.tag == "SavePoint")
		{
			this.action = Action.Save;
			this.actionObject = other.gameObject;
		}
		else if(other.tag == "NPC" && other.transform.parent.gameObject.GetComponent<NPC>().IsSpeakable())
		{
			this.action = Action.Speak;
			this.actionObject = other.gameObject;
		}
		else if(other.tag == "Door" && this.action != Action.OpenSwitch && !other.gameObject.GetComponent<Door>().IsOpened())
		{
			this.action = Action.OpenDoor;
			this.actionObject = other.gameObject;
		}
		else if(other.tag == "Switch" && !other.gameObject.GetComponent<Switch>().IsOpened())
		{
			this.action = Action.OpenSwitch;
			this.actionObject = other.gameObject;
		}
		else if(other.tag == "Chest" && !other.transform.parent.gameObject.GetComponent<Chest>().IsOpened())
		{
			this.action = Action.OpenChest;
			this.actionObject = other.gameObject;
		}
		else if(other.tag == "Text")
		{
			this.action = Action.Look;
			this.actionObject = other.gameObject;
		}
		
		if(other.tag == "Water")
		{
			if(this.transform.position.y < (other.transform.position.y - 1.28f) 
					 && this.state != State.Swim
					 && this.state != State.Turtle)
			{
				this.SetSwimState(other.transform.position);
			}
		}
	}
	
	// Global alpha functions
	private void SetGlobalAlpha(float a)
	{
		// Above 0.99 it restores opaque shaders with alpha 1; otherwise it swaps in transparent
		// shaders and sets alpha to a. It runs every physics step from Refresh3DGUI and goes
		// through renderer.material, which gives each renderer its own material instance.
		if(a > 0.99f)
		{
			foreach(MeshRenderer mr in renderers)
			{
				mr.material.shader = Shader.Find("Diffuse");
				Color c = mr.material.color;
				mr.material.color = new Color(c.r, c.g, c.b, 1.0f);
			}
			foreach(SkinnedMeshRenderer mr in skinnedMeshRenderers)
			{
				mr.material.shader = Shader.Find("Toon/Lighted");
				Color c = mr.material.color;
				mr.material.color = new Color(c.r, c.g, c.b, 1.0f);
			}
		}
		else
		{
			foreach(MeshRenderer mr in renderers)
			{
				mr.material.shader = Shader.Find("Transparent/Diffuse");
				if(mr.material.HasProperty("_Color"))
				{
					Color c = mr.material.color;
		        	mr.material.color = new Color(c.r, c.g, c.b, a);
				}
			}
			foreach(SkinnedMeshRenderer mr in skinnedMeshRenderers)
			{
				mr.material.shader = Shader.Find("Custom/TransparentLightedToon");
				if(mr.material.HasProperty("_Color"))
				{
					Color c = mr.material.color;
		        	mr.material.color = new Color(c.r, c.g, c.b, a);
				}
			}
		}
	}
	
	/// <summary>
	/// With Block held and a guard targeted, aims one unit above the guard; otherwise at the point
	/// 100 units ahead of the camera through the reticle (viewport 0.5, 0.55).
	/// </summary>
	public Vector3 GetCurrentTargetPosition()
	{
		Vector3 currentTarget;
		if(this.autoAimTarget != null && Input.GetButton("Block"))
		{
			currentTarget = this.autoAimTarget.position + Vector3.up;
		}
		else
		{
			currentTarget = this.mainCamera.camera.ViewportToWorldPoint(new Vector3(0.5f, 1f - targetHeightCoeff, 100f));
		}
		return currentTarget;
	}
	
	/// <summary>
	/// Among guards within the selected item's range that are not knocked out, chooses the one
	/// whose direction best matches the camera-relative stick, or the facing when there is no
	/// input; the first one found wins ties. For example, guards with alignments 0.9 and 0.3 give
	/// the first. The flute and the grapple never auto-target.
	/// </summary>
	private Transform FindAutoTarget(float vertical, float horizontal)
	{
		if(this.selectedItem == ItemName.Flute || this.selectedItem == ItemName.Grapple)
		{
			return null;
		}
			
		Collider [] tagColliders = Physics.OverlapSphere(this.transform.position, SaveData.hero.items[(int)this.selectedItem].range);

		Collider targetCollider = null;
		Vector3 targetDirection;
		Vector3 curDirection = Vector3.zero;
		Vector3 inputDirection = this.GetDirectionFromCamera(vertical, horizontal);
		if(inputDirection.magnitude > 0.0f)
		{
			inputDirection.Normalize();
		}
		else
		{
			inputDirection = transform.forward;
		}
		
		foreach(Collider col in tagColliders)
		{
			if(col.gameObject.tag == "Guard" && !col.GetComponent<Ia>().IsKO())
			{
				targetDirection = col.transform.position - this.transform.position;
				if(targetCollider == null)
				{
					targetCollider = col;
					curDirection = targetCollider.transform.position - this.transform.position;
				}
				else if(Vector3.Dot(targetDirection.normalized, inputDirection) > Vector3.Dot(curDirection.normalized, inputDirection))
				{
					targetCollider = col;
					curDirection = targetCollider.transform.position - this.transform.position;
				}
			}
		}
		
		if(targetCollider != null)
		{
			return targetCollider.transform;
		}
		return null;
	}
	
	// Faire le premier raycast sur camera puis cast le tir de la fleche jusqu'au point d'inflexion
	private void Aim(ItemName item)
	{
		// Fills weapon, weapon2target and weaponDistance for the reticle and the next shot. The
		// direction goes to the auto-target when blocking, else to the camera-centre hit within
		// 3000, else to a point 1000 along that ray with distance set to range. A second ray from
		// the weapon, within range, marks the shot blocked (-1) when it meets a different tagged
		// object more than 0.05 from the aimed point.
		Vector3 centerPoint = Vector3.zero;
		Item[] items = SaveData.hero.items;
		
		this.weapon = this.heldItem[(int)item].transform.position;
		Vector3 shootCenter;
		GameObject centerObject = null;
		RaycastHit hitCenter;
		bool hasHitCenter = false;
		
		if(Input.GetButton("Block") && this.autoAimTarget != null)
		{
			hasHitCenter = true;
			centerPoint = autoAimTarget.position + Vector3.up;
			centerObject = this.autoAimTarget.gameObject;
			this.weapon2target = centerPoint - this.weapon;
			this.weapon2target.Normalize();
		}
		else
		{
			Ray rayCenter = Camera.main.ScreenPointToRay(new Vector3(Screen.width/2, Screen.height * (1f - this.targetHeightCoeff), 0));
			
			hasHitCenter = Physics.Raycast(rayCenter, out hitCenter, 3000.0f, Utils.playerAimMask);
			if(hasHitCenter)
			{
				this.weapon2target = hitCenter.point - this.weapon;
				this.weapon2target.Normalize();
				centerPoint = hitCenter.point;
				centerObject = hitCenter.collider.gameObject;
			}
			else
			{
				this.weapon2target = rayCenter.origin + rayCenter.direction * 1000.0f - this.weapon;
				this.weapon2target.Normalize();
				this.weaponDistance = items[(int)item].range;
			}
		}
		
		if(hasHitCenter)
		{
			RaycastHit tempHit;
			bool hitPointModified = Physics.Raycast(this.weapon, this.weapon2target, out tempHit, items[(int)item].range, Utils.playerAimMask);	
			if(hitPointModified)
			{
				shootCenter = tempHit.point;
				this.weaponDistance = tempHit.distance;
				bool pathBlocked = false;
				if(Utils.GetUpperTaggedObject(centerObject) != Utils.GetUpperTaggedObject(tempHit.collider.gameObject))
				{
					if( (centerPoint - shootCenter).magnitude > 0.05f )
					{
						this.weaponDistance = -1f;
						pathBlocked = true;
					}
				}
				// Grapple only: the landing spot is the hit minus the eye offset projected onto
				// the wall, so the eyes line up with the hit. The spot must pass
				// CheckFinalClimbPosition without the step limit and be Climbable.
				if(!pathBlocked && item == ItemName.Grapple)
				{
					Vector3 eyeOnWallPosition = eyePosition - Vector3.Dot(eyePosition, tempHit.normal) * tempHit.normal;
					Vector3 tempTargetPoint = tempHit.point - eyeOnWallPosition;
					if( !this.CheckFinalClimbPosition(tempTargetPoint, -tempHit.normal, out this.targetPoint, out this.targetNormal, false)
						|| tempHit.collider.tag != "Climbable")
					{
						this.weaponDistance = -1f;
					}
					else{
						RaycastHit backHit;
						
						Vector3 transform2target = this.targetPoint - this.transform.position;
						
						// Sweeps the middle half of the body toward the landing spot, with sphere
						// centres at height × 0.25 + radius and height × 0.75 - radius.
						float pointingHeight = 0.5f; // 0-1 % of player height
						Vector3 startBottomSphereCenter = this.transform.position + (this.controller.height * (0.5f - pointingHeight / 2f) + this.controller.radius) * Vector3.up;
						Vector3 startTopSphereCenter = this.transform.position + (this.controller.height * (0.5f + pointingHeight / 2f) - this.controller.radius) * Vector3.up;
						
						// Tolerance for the sweep's first contact around the target's mid-height.
						// With height 1.6 and radius 0.3 it is √(0.4² + 2 × 0.3²) ≈ 0.58; a
						// contact farther away means something is in the path.
						float maxInterDist = Mathf.Sqrt((this.controller.height * pointingHeight/2f) * (this.controller.height * pointingHeight/2f) + 2 * this.controller.radius * this.controller.radius);
						
						bool target2ImpactIsPossible = Physics.CapsuleCast(startBottomSphereCenter, startTopSphereCenter, this.controller.radius, transform2target, out backHit, transform2target.magnitude, Utils.playerGrapleCastMask);
						
						Debug.Log(Time.time + " contact " + target2ImpactIsPossible);
						
						if(target2ImpactIsPossible)
						{
						    Debug.DrawLine(backHit.point, backHit.point + backHit.normal, Color.red);
						    Debug.DrawLine(this.targetPoint, this.targetPoint + this.targetNormal, Color.yellow);
						    Debug.Log(Time.time + " contact at " + backHit.point + " target " + (this.targetPoint + this.controller.height/2f * Vector3.up) + " dist" + (backHit.point - (this.targetPoint + this.controller.height/2f * Vector3.up)).magnitude + " max " + maxInterDist);
						    float interDist = (backHit.point - (this.targetPoint + this.controller.height/2f * Vector3.up)).magnitude;
						    if(interDist > maxInterDist)
						    {
							    this.weaponDistance = -1f;
						    }
						}
					}
				}
			}
			else
			{
				// Nothing hit within range: distance is set to the range, which the reticle shows
				// as out of reach.
				this.weaponDistance = items[(int)item].range;
			} 
		}
	}
	
	// 3D GUI
	
	private void OnGUI()
	{
		// Draws the reticle at the current target while a ranged item is drawn, and skips it when
		// the target is behind the camera. Size is 10% of screen width times 3 when uncharged,
		// down to 1 when fully charged; half charge gives 2, or 20%. Red means blocked, white in
		// range, orange at or beyond range. It is opaque only at full charge and turns 20° per
		// second held; GUI colour and matrix are restored afterwards.
		int width = Screen.width;
		int height = Screen.height;

		if(this.showTarget)
		{
			Vector3 currentTarget = this.GetCurrentTargetPosition();
	
			Vector3 targetImagePosition = mainCamera.camera.WorldToScreenPoint(currentTarget);
			if(targetImagePosition.z < 0)
			{
				return;
			}
			
			float tposx = targetImagePosition.x;
			// GUI y runs downward while screen y runs upward.
			float tposy = height - targetImagePosition.y;
			
			GUI.depth = 10;
			
			float weaponState = Mathf.Clamp(timeSinceDown[(int)selectedItem] / SaveData.hero.items[(int)selectedItem].charge, 0f, 1f);
			
			float coeff = 1F + (1 - weaponState) * 2;
			
			float size = 0.1f * width;
			
			Color rightColor = new Color ( 1f, 0f, 0f);
			
			if(weaponDistance > 0f && weaponDistance < SaveData.hero.items[(int)selectedItem].range)
			{
				rightColor = new Color (1f, 1f, 1f);	
			}
			
			if(weaponDistance >= SaveData.hero.items[(int)selectedItem].range)
			{
				rightColor = new Color (1f, 0.5f, 0f);	
			}
			
			rightColor = new Color(rightColor.r, rightColor.g, rightColor.b, (weaponState == 1f) ? 1f : 0.25f);
			
			Color backUpColor = GUI.color;
			
			GUI.color = rightColor;
			
			Matrix4x4 backUpMatrix = GUI.matrix;
			
			GUIUtility.RotateAroundPivot(timeSinceDown[(int)selectedItem] * 20f, new Vector2(tposx, tposy));
			
			GUI.DrawTexture(new Rect(tposx - (0.5f * coeff * size), tposy - (0.5f * coeff * size),coeff * size, coeff * size), targetTextures[(int)selectedItem]);
			
			GUI.matrix = backUpMatrix;
			
			GUI.color = backUpColor;
		}
		
	}
	
	/// <summary>
	/// Places the auto-aim marker 2.5 above the target, scaled by a tenth of its camera distance so
	/// its size on screen stays steady, and hides all item targets. It then fades the body toward
	/// the camera's proximityFactor, capped at 0.5 while aiming past half charge, easing by 20 ×
	/// deltaTime per step (40% of the way at deltaTime 0.02).
	/// </summary>
	private void Refresh3DGUI()
	{
		if(this.autoAimTarget != null)
		{
			this.autoAim.transform.position = autoAimTarget.position + Vector3.up * 2.5f;
			this.autoAim.transform.localScale = Vector3.one * Vector3.Distance(this.mainCamera.transform.position, this.autoAim.transform.position) * 0.1f;
		}
		else
		{
			this.autoAim.transform.localScale = Vector3.zero;
		}
		
		foreach(GameObject go in target)
		{
			if(go)
			{
				go.transform.localScale = Vector3.zero;
			}
		}
		
		ItemName actionItem = ItemName.None;
		
		if(Input.GetButton("Fire2"))
		{
			actionItem = SaveData.controls.secondary;
		}
		else if(Input.GetButton("Fire3"))
		{
			actionItem = SaveData.controls.tertiary;
		}
		
		// Charge fraction of the item whose button is held, clamped to 0..1.
		float weaponState = this.timeSinceDown[(int)actionItem] / SaveData.hero.items[(int)actionItem].charge;
		
		weaponState = Mathf.Clamp(weaponState, 0f, 1f);
		
		float alphaFactor = mainCamera.GetComponent<MouseCameraControl>().proximityFactor;
		
		if(this.showTarget && weaponState > 0.5f && alphaFactor > 0.5f)
		{
			alphaFactor = 0.5f;
		}
		
		globalAlphaFactor = Mathf.Lerp(globalAlphaFactor, alphaFactor, Time.deltaTime * 20f);
		SetGlobalAlpha(globalAlphaFactor);
	}
	
	/// <summary>
	/// Contact frame: orthonormal forward into the surface, up and right, plus point, normal, and a
	/// contact flag that is reset before each move.
	/// </summary>
	private struct Frame
	{
		public Vector3 forward;
		public Vector3 up;
		public Vector3 right;
		public Vector3 point;
		public Vector3 normal;
		public bool contact;
	}
}
