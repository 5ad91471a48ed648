/*
 * Lets a held weapon deal melee hits when its trigger touches another character during the owner's
 * attack animation, and fire arrows on the rising edge of that animation value. Start finds the
 * owning character by walking up the hierarchy and records which hand holds the weapon. The hand
 * picks the animator parameter that both paths read. Without an owner, melee hits never apply.
 */
using UnityEngine;

/// <summary>
/// Explains how the weapons works.
/// </summary>
public class Weapon : MonoBehaviour
{
	[HideInInspector]
	public bool selected = false;
	public float damage = 1f;
	public float impactPower = 3f;
	public float range = 30f;
	public float speed = 30f;
	[HideInInspector]
	public int hitNumber = 1;  // If you hit several times with the same weapon one can not take more damage from this weapon in the current frame.

	GameObject topParent;
	string attackHitName;
	Collider[] selfColliders;
	Animator animator;
	float lastAttackHit;
	float attackHit;

	void Start ()
	{
		topParent = gameObject;
		Debug.Log ("weapon " + Utils.GetFullName (gameObject));
		// The walk stops at the first ancestor with Ia or MainCharacterControl; if there is none,
		// topParent ends up null.
		while (topParent != null && (topParent.GetComponent<Ia>() == null && topParent.GetComponent<MainCharacterControl>() == null))
		{
			if (topParent.name == "hand_r")
			{
				attackHitName = "AttackHitR";
			}
			if (topParent.name == "hand_l")
			{
				attackHitName = "AttackHitL";
			}

			topParent = topParent.transform.parent != null ? topParent.transform.parent.gameObject : null;
		}

		if (topParent != null)
		{
			selfColliders = topParent.GetComponentsInChildren<Collider> ();
			// The weapon's collider ignores every other collider of its owner, so swinging never
			// collides with the wielder.
			foreach (Collider c in selfColliders)
			{
				if (c != collider)
				{
					Physics.IgnoreCollision(collider, c);
				}
			}

			animator = topParent.GetComponentInChildren<Animator> ();
		}
	}

	public void Effects (Vector3 position)
	{
		Utils.Instantiate(Resources.Load ("Prefabs/Effects/Particles/hitSmoke"), position, Quaternion.identity);
		Utils.Instantiate(Resources.Load ("Prefabs/Utils/megaHitSound"), position, Quaternion.identity);
	}

	void OnTriggerEnter (Collider other)
	{
		if (topParent == null)
		{
		    return;
		}

		// Auto-hit with itself is bad.
		if (Utils.UpperTag (other.gameObject) == Utils.UpperTag (gameObject))
		{
			return;
		}
		
		// The weapon is not selected (has been taken from someone), or we don't know this bone (doesn't count)
		if (! selected || attackHitName == null || animator.GetFloat (attackHitName) <= 0f)
		{
			return;
		}

		// The hit id combines the instance ID and hitNumber, made non-negative, so it depends on
		// this weapon and its hitNumber.
		int unsignedHitNumber = GetInstanceID () + hitNumber;
		unsignedHitNumber = unsignedHitNumber > 0 ? unsignedHitNumber : -unsignedHitNumber;

		// Bones need to be mapped to upper objects that should be hit in total.
		GameObject objectToHit = Utils.GetUpperTaggedObject (other.gameObject);

		// Only the tagged character object itself takes damage; touching one of its child
		// colliders does nothing.
		if (objectToHit != other.gameObject)
		{
			return;
		}

		// Knockback points from the owner toward the target and is scaled by impactPower.
		Vector3 normalizedDirection = objectToHit.transform.position - topParent.transform.position;
		normalizedDirection.Normalize();

		if (objectToHit.tag == "Guard")
		{
			Ia guardIa = Utils.GetGuard(other.gameObject).GetComponent<Ia>();
			guardIa.SetDamage (damage, normalizedDirection*impactPower, unsignedHitNumber, name);
		}

		if (objectToHit.tag == "Player")
		{
			MainCharacterControl player = Utils.GetPlayer(other.gameObject).GetComponent<MainCharacterControl>();
			player.Damage (damage, normalizedDirection*impactPower, unsignedHitNumber, name);
		}
	}

	/// <summary>
	/// Shoot a projectile to the target.
	/// </summary>
	/// <param name="origin">Origin , must not be the projectile's target (shoot itself)</param>
	/// <param name="target">Target.</param>
	/// <returns>True if the projectile is shooted</returns>
	public bool Shoot (Vector3 origin, Vector3 target)
	{
		if (! selected || attackHitName == null)
		{
			return false;
		}

		attackHit = animator.GetFloat (attackHitName);
		// Fires once when the animator value rises from zero or below to above zero. With values
		// 0, 0.3 and 0.8 over three calls, only the second call shoots. lastAttackHit updates on
		// every call, so Shoot must run each frame through the animation to catch the edge.
		if (lastAttackHit <= 0f && attackHit > 0f)
		{
			GameObject projectile = Utils.Instantiate (Resources.Load ("Prefabs/Items/arrowRoot"));
			projectile.transform.position = origin;

			Vector3 normalizedDirection = (target - projectile.transform.position).normalized;
			projectile.transform.LookAt (projectile.transform.position + normalizedDirection);

			projectile.GetComponent<Projectile> ().v0 = normalizedDirection * speed;
			// Setting origin to the owner makes the arrow ignore its shooter and, for guards, use
			// the guard projectile mask.
			projectile.GetComponent<Projectile> ().origin = topParent;
			projectile.GetComponent<Projectile> ().range = range;

			lastAttackHit = attackHit;
			return true;
		}

		lastAttackHit = attackHit;
		return false;
	}
}
