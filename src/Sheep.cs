/*
 * A sheep grazes until a random roll asks the Seeker for a path to a random point near a fixed
 * anchor. The roll is rare on a timer and frequent when the player is close. The path comes back
 * through onPathComplete. FixedUpdate then steers the rigidbody point by point until the path
 * ends, stalls or fails, and the sheep goes back to grazing.
 */
using UnityEngine;
using Pathfinding;

public class Sheep : MonoBehaviour {
	Transform targetTransform;
	Vector3 targetOffset;
	Vector3 lastPos;
	GameObject player;
	
	Seeker seeker;
	//The calculated path
	Path currentPath;
	//The AI's speed in world units per second
	float speed = 3;
	float rotationSpeed = 8;
	//What point in the path the AI is currently heading for
	int currentPathPoint = 0;
	Vector3 currentPathGoal;
	Animation anim;
	float periodMove = 15f;
	float periodFlee = 0.1f;
	float radius = 20f;
	float radiusFlee = 10f;
	
	void Start () {
		// The anchor stays at the spawn point, so targets stay within a square of side 2*radius
		// around it.
		GameObject target = new GameObject(name+"Target");
		target.transform.position = transform.position;
		targetTransform = target.transform;
		target.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
		player = GameObject.FindGameObjectWithTag("Player");
		seeker = GetComponent<Seeker>();
		rigidbody.freezeRotation = true;
		anim = GetComponentInChildren<Animation>();
		// Gives horns to about one sheep in five.
		if (Random.Range(0f, 1f) > 0.8f) {
			GameObject horns = ((GameObject)Instantiate(Resources.Load("Prefabs/Animals/sheepHorns")));
			horns.transform.parent = transform.Find("sheep/sheepArmature/root/spine/neck/head");
			horns.transform.localPosition = new Vector3(0.055f, 0, -0.041f);
			
		}
	}
	bool isWithinCylinderDistance(Vector3 pos1, Vector3 pos2, float r, float rh) {
		 return (new Vector3(pos2.x - pos1.x, 0, pos2.z - pos1.z).magnitude <= r && Mathf.Abs(pos2.y - pos1.y) < rh);
	}
	bool isWithinCylinderDistance(Vector3 distance, float r, float rh) {
		 return (new Vector3(distance.x, 0, distance.z).magnitude <= r && Mathf.Abs(distance.y) < rh);
	}
	void onPathComplete(Path p) {
		if (p.error) {
			currentPath = null;
		} else {
			currentPath = p;
		}
		// Starts at point 1, skipping the path's first point. A failed path leaves the sheep
		// grazing.
		currentPathPoint = 1;
	}
	void ComputePath(Vector3 start, Vector3 end) {
		// If a search is still running, the new target is dropped.
		if (seeker.IsDone()) {
			seeker.StartPath(start, end, onPathComplete);
		}
	}
	//Move
  	bool MoveRigidBody(Vector3 distance, float speed) {
   		// Only horizontal velocity is set, so y keeps gravity.
   		Vector3 move = new Vector3(distance.x, 0, distance.z);
		move = move.normalized*speed;
		rigidbody.velocity = new Vector3(move.x, rigidbody.velocity.y, move.z);
		if (move.magnitude > 0)
		{
		Quaternion dir = Quaternion.LookRotation(move);
		rigidbody.MoveRotation(Quaternion.Slerp(transform.rotation, dir, rotationSpeed*Time.deltaTime));
		}
		
		// At speed 3 and a 0.02 s step, a move of 0.006 or less counts as stalled.
		bool isMoving = (transform.position - lastPos).magnitude > 0.1f*speed*Time.deltaTime;
		lastPos = transform.position;
		return isMoving;
	}
	void FixedUpdate () {
		if (currentPath == null) {
		float random = Random.Range(0f, 1f);
			anim.CrossFade("sheep_001_eat_1_30");
			rigidbody.velocity = new Vector3(0, rigidbody.velocity.y, 0);
			// For a 0.02 s step, 0.02/15 ≈ 0.0013 per step, so about one wander every 15 s.
			if (random < Time.deltaTime/periodMove) {
				targetOffset = new Vector3(Random.Range(-radius, radius), 0, Random.Range(-radius, radius));
				ComputePath(rigidbody.transform.position, targetTransform.position+targetOffset);
			}
			
			if (player == null) {
				player = GameObject.FindGameObjectWithTag("Player");
			}
			if (player == null) {
				return;
			}
			float distance = Vector3.Distance(player.transform.position, transform.position);
			// Uses the same roll, at 0.02/0.1 = 0.2 per step, so a close player soon triggers a
			// new path.
			if (distance < radiusFlee && random < Time.deltaTime/periodFlee ) {
				targetOffset = new Vector3(Random.Range(-radius, radius), 0, Random.Range(-radius, radius));
				ComputePath(rigidbody.transform.position, targetTransform.position+targetOffset);
			}
		} else if (currentPathPoint < currentPath.vectorPath.Count)  {
			anim.CrossFade("sheep_002_runJump_1_20");
			anim["sheep_002_runJump_1_20"].speed = 1.5f;
			// A stall drops the path, so the sheep stops pushing into an obstacle.
			if (!MoveRigidBody(currentPath.vectorPath[currentPathPoint]-rigidbody.transform.position, speed))
			{
				currentPath = null;
				return;
			}
			// A point counts as reached within 0.1 units horizontally and under 2 units of height.
			if (isWithinCylinderDistance(rigidbody.transform.position, currentPath.vectorPath[currentPathPoint], 0.1f, 2))
			{
				currentPathPoint = currentPathPoint + 1;
			}
 			
		} else {
			currentPath = null;
		}
	}
}
