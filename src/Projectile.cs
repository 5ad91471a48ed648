/*
 * Moves a thrown or shot object each physics step in a straight line that bends under gravity once
 * it passes its range, raycasting ahead to find what it hits. On a hit it hides the mesh,
 * schedules its own destruction, and spawns effects, sound waves and damage that depend on the
 * projectile type and the surface. The shooter sets v0, origin and range before the first step.
 * Origin selects which layers can be hit and keeps the shooter's own colliders from stopping the
 * shot.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
	public enum ProjectileType {Stone, Arrow, Bomb, Fruit, Max};
	public Vector3 v0;
	public float range;
	public GameObject origin;
	public ProjectileType type;
	Vector3 speed;
	/// <summary>
	/// Horizontal distance travelled so far, compared with range to decide when gravity starts
	/// acting.
	/// </summary>
	float distance;
	MeshRenderer meshRenderer;

	// Use this for initialization
	void Start () 
	{
		meshRenderer = GetComponentInChildren<MeshRenderer> ();
	}
	
	void FixedUpdate () 
	{
		RaycastHit hit;
		// The ray length equals one step of travel, so a hit is found before the object moves past
		// it.
		float distanceCheck = v0.magnitude * Time.deltaTime;
		LayerMask checkLayerMask;
		// Shots whose origin is a guard use their own layer mask; shots with no origin, or from
		// anyone else, use the common mask.
		if (origin != null)
		{		
			if (Utils.GetGuard (origin))
			{
				checkLayerMask = Utils.projectileFromGuardMask;
			}
			else
			{
				checkLayerMask = Utils.projectileMask;
			}
		}
		else
		{
			checkLayerMask = Utils.projectileMask;
		}

		// An enabled mesh marks a projectile still in flight. Once it is hidden, neither branch
		// runs, so it stops moving and cannot hit again during the second before destruction. Hits
		// on the shooter's own hierarchy are ignored.
		if (meshRenderer.enabled && Physics.Raycast (transform.position, v0, out hit, distanceCheck, checkLayerMask) && (origin == null || !hit.transform.IsChildOf (origin.transform)))
		{
			meshRenderer.enabled = false;
			DestroyObject (gameObject, 1f);

			GameObject soundGo;
			GameObject guard;
			MouseCameraControl cameraControl = Camera.main.GetComponent<MouseCameraControl>();

			// A switch that needs no key and is still closed opens when any projectile hits it.
			if ((hit.transform.parent) && hit.transform.parent.tag == "Switch")
			{
				Switch sw = hit.transform.parent.GetComponent<Switch>();
				if (sw.key == string.Empty && ! sw.IsOpened ())
				{
					sw.Open ();
				}
			}

			if (hit.collider.tag == "Water")
			{
				Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"), hit.point, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Effects/waterSplash"), hit.point, Quaternion.Euler(0, Random.Range(0, 360), 0));				

				if (type == ProjectileType.Bomb)
				{
					Utils.Instantiate("Prefabs/Effects/Particles/hugeWaterSplashDroplets", hit.point, Quaternion.identity);
				}
				else
				{
					Utils.Instantiate(Resources.Load("Prefabs/Utils/lightWaterSplashSound"), hit.point, Quaternion.identity);
				}

				// Stones make a sound wave of radius 25 and arrows one of radius 10; other types
				// leave the wave's radius unchanged.
				soundGo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), hit.point, Quaternion.identity);
				if (type == ProjectileType.Stone)
				{
					soundGo.GetComponent<SoundEcho>().radius = 25f;
				}
				else if (type == ProjectileType.Arrow)
				{
					soundGo.GetComponent<SoundEcho>().radius = 10f;
				}
			}
			else 
			{
				if (type == ProjectileType.Stone)
				{
					Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/slingStoneBreak"), hit.point, Quaternion.identity);
					soundGo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), hit.point, Quaternion.identity);
					soundGo.GetComponent<SoundEcho>().radius = 25f;			

					// A stone only knocks the guard back and deals no damage.
					if (guard = Utils.GetGuard(hit.collider.gameObject))
					{
						guard.GetComponent<Ia>().SetDamage (0f, v0.normalized * 3f, -1, string.Empty);
					}
				}
				else if (type == ProjectileType.Arrow)
				{
					Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/zenSmoke"), hit.point, Quaternion.identity);
					Utils.Instantiate(Resources.Load("Prefabs/Utils/punchSound"), hit.point, Quaternion.identity);
					soundGo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), hit.point, Quaternion.identity);
					soundGo.GetComponent<SoundEcho>().radius = 10f;

					// Arrows deal 1 damage to the player or 5 to a guard, pushing the target along
					// the flight direction.
					if (Utils.GetPlayer(hit.collider.gameObject))
					{
						Utils.GetPlayer(hit.collider.gameObject).GetComponent<MainCharacterControl>().Damage (1f, v0.normalized * 7f, -1, string.Empty);
					}
					else if (guard = Utils.GetGuard(hit.collider.gameObject))
					{
						guard.GetComponent<Ia>().SetDamage (5f, v0.normalized * 7f, -1, string.Empty);
					}
				}
			}

			if (type == ProjectileType.Bomb)
			{
				Debug.Log ("Boom");
				cameraControl.SetBuzz (Utils.PowerFromDistanceToCam(30f, transform.position) * 0.2f, 2f);
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/bombSmoke"), hit.point, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Sounds/bombSound"), hit.point, Quaternion.identity);

				soundGo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), hit.point, Quaternion.identity);
				soundGo.GetComponent<SoundEcho>().radius = 50f;

				GameObject player;
				// Everyone within 5 units takes 20 damage, or 1 for the player. The guard hit
				// directly is pushed along the flight direction and everyone else away from the
				// bomb. The player's hit passes Time.frameCount as its hit id.
				Collider[] hitColliders = Physics.OverlapSphere(hit.point, 5f, Utils.guardMask | Utils.playerMask);
				foreach (Collider hittingCollider in hitColliders)
				{
					if (hittingCollider.GetComponent<Ia>() != null)
					{
						Debug.Log("heard by " + hittingCollider.name);

						guard = hittingCollider.gameObject; 
						if (guard == Utils.GetGuard(hit.collider.gameObject))
						{
							guard.GetComponent<Ia>().SetDamage(20f, v0.normalized * 15f, -1, string.Empty);
						}
						else
						{
							guard.GetComponent<Ia>().SetDamage(20f, (guard.transform.position - transform.position).normalized * 15f, -1, string.Empty);
						}
					}
					else if ((player = Utils.GetPlayer(hittingCollider.gameObject)) != null)
					{
						player.GetComponent<MainCharacterControl>().Damage(1f, (player.transform.position - transform.position).normalized * 15f, Time.frameCount, string.Empty);
					}
				}
			}
			else if (type == ProjectileType.Fruit)
			{
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/bombSmoke"), hit.point, Quaternion.identity);

				soundGo = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), hit.point, Quaternion.identity);
				soundGo.GetComponent<SoundEcho>().radius = 10f;

				// A fruit that strikes an animal cures it and adds the animal's reward to the
				// hero's money, with a notification.
				if (hit.collider.tag == "Animal")
				{
					hit.collider.GetComponent<IllAnimal>().SetCured();
					int reward = hit.collider.GetComponent<IllAnimal>().reward;
					SaveData.hero.money += reward;
					NotificationManager.Get ().AddNotif (MasterManager.Get().globalLocalization.GetLine ("money") + (reward > 0 ? " +" : " ") +  reward.ToString ("#"));
				}
			}
		}
		else if (meshRenderer.enabled)
		{
			const float distanceToGravity = 30f;
			// Gravity fades in over the 30 units past range. With range 30 and distance 45 the
			// factor is 0.5, and gravity is full from 60 on. Below range the factor is negative,
			// which is why it is applied only past range.
			float gravityFactor = Mathf.Min((distance - range) / distanceToGravity, 1f);
			if (distance > range)
			{
				v0 += Physics.gravity * gravityFactor * Time.deltaTime;
			}
			distance += new Vector3 (v0.x, 0f, v0.z).magnitude * Time.deltaTime;
			transform.position += v0 * Time.deltaTime;
		}
	}
}
