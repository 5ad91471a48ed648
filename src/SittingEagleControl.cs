/*
 * A perched eagle idles with randomly paced rest and look-around animations, easing back to its
 * random starting heading. When the Player is within radius and no more than one unit below it, it
 * stares and turns toward the player instead. On each new approach it unfolds its wings with a
 * sound, and within two units it attacks at most once per attackPeriod, spawning the impact and
 * ejecting the player. lastAnimStart and animLength are shared by every animation branch to decide
 * when the next clip may start.
 */
using UnityEngine;

public class SittingEagleControl : MonoBehaviour {

	public float radius = 6f;
	public float attackPeriod = 2f;
	public GameObject impact;

	private GameObject player;
	private float lastAttackTime;
	private Animation anim;
	private bool playerWasNear;
	private float lastAnimStart;
	private float animLength;
	private Quaternion originalRotation;

	void Start () {
		player = GameObject.FindGameObjectWithTag("Player");
		// Backdating by one period lets the first attack happen at once.
		lastAttackTime = Time.time - attackPeriod;
		transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
		originalRotation = transform.rotation;

		anim = GetComponentInChildren<Animation>();
		anim["eagle_002_unfoldWings_1_60"].speed = 2f;
		lastAnimStart = Time.time;
		animLength = anim.clip.length;
	}

	void IsPlayerVisibleFrom(Vector3 pos) {
	}

	void IdleAnimationControl() {
		float animRand = Random.Range(0f, 1f);
		float averageBlinkDelay = 5f;

		if (Time.time > lastAnimStart + animLength) {
			anim["eagle_001_restIdle_1_75"].speed += Random.Range(-0.1f, 0.1f);
			anim["eagle_001_restIdle_1_75"].speed = Mathf.Clamp(anim["eagle_001_restIdle_1_75"].speed, 0.1f, 1f);
			anim.CrossFade("eagle_001_restIdle_1_75");
			animLength = Random.Range(1f, 5f);
			lastAnimStart = Time.time;
		}
		// A per-step chance of deltaTime/5 gives, on average, one look-around about every five
		// seconds of idling.
		if (animRand < (Time.deltaTime/averageBlinkDelay)) {
			anim.Blend("eagle_004_lookAround_1_95");
		}
		transform.rotation = Quaternion.Slerp(transform.rotation, originalRotation, 0.05f);
	}

	void StareAnimationControl() {
		if (Time.time > lastAnimStart + animLength) {
			anim.CrossFade("eagle_006_stare_1_10");
			animLength = anim["eagle_006_stare_1_10"].length;
			lastAnimStart = Time.time;
		}
	}

	void FixedUpdate () {
		if (!player) {
			player = GameObject.FindGameObjectWithTag("Player");
		}

		if (!player) return;

		Vector3 playerDiff = (player.transform.position - transform.position);
		Vector3 playerDiffFlat = new Vector3(playerDiff.x, 0, playerDiff.z);
		float playerDist = playerDiff.magnitude;
		playerDiffFlat.Normalize();

		// Distance is measured in 3D, so height counts. A player more than one unit below the
		// perch is ignored even when close.
		if (playerDist > radius || player.transform.position.y < transform.position.y - 1)
		{
			playerWasNear = false;
			IdleAnimationControl();
			return;
		}

		StareAnimationControl();


		Quaternion targetRot = Quaternion.LookRotation(playerDiffFlat);
		transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, 0.15f);

		if (!playerWasNear && !anim.IsPlaying("eagle_002_unfoldWings_1_60")) {
			anim.CrossFade("eagle_002_unfoldWings_1_60");
			lastAnimStart = Time.time;
			// At speed 2 the clip plays in half its length, and subtracting 0.2 lets the stare
			// start just before the unfold ends. For example, a 2-second clip gives 0.8 seconds.
			animLength = anim["eagle_002_unfoldWings_1_60"].length / anim["eagle_002_unfoldWings_1_60"].speed - 0.2f;
			
			GetComponent<SoundVariation>().ReInitVolumeAndPitch();
			audio.Play();
		}
		playerWasNear = true;
		
		if (playerDist < 2 && Time.time >= lastAttackTime + attackPeriod) {
			// attack
			Utils.Instantiate(impact, transform.position + (playerDiffFlat * 1.5f), Quaternion.identity);
			
			anim.CrossFade("eagle_007_attack_1_20", 0.1f);
			lastAnimStart = Time.time;
			animLength = 0.2f;
			
			transform.Find("attackSound").audio.Play();
			lastAttackTime = Time.time;
			player.GetComponent<MainCharacterControl>().SetEjectState(playerDiffFlat * 4f, true);
		}
	}
}
