/*
 * Moves a projectile each physics step along its velocity v0, casting a ray ahead by one step's
 * travel. On a hit it hides the mesh, destroys the object a second later and opens a keyless
 * closed switch. It then spawns splash effects on water or, going by the renderer's object name,
 * damages a player or guard or alerts guards near a stone's impact. Gravity bends the path only
 * after horizontal distance passes range.
 */
using UnityEngine;
using System;

public class Arrow : MonoBehaviour
{
	private Vector3 speed;
	private float distance;
	private MeshRenderer meshRenderer;

	public Vector3 v0;
	public float range;
	public GameObject origin;

	void Start()
	{
		meshRenderer = GetComponentInChildren<MeshRenderer>();
	}

	void FixedUpdate()
	{
		RaycastHit hit;

		// The ray is as long as this step's move, so it catches anything the position update below
		// would pass through.
		float nextMove = v0.magnitude * Time.deltaTime;
		LayerMask castMask = Utils.projectileMask;
		
		// A projectile fired by a guard uses its own cast mask.
		GameObject guard = Utils.GetGuard(origin);
		if (guard)
			castMask = Utils.projectileFromGuardMask;

		// A disabled renderer marks the projectile as spent, so later steps do nothing until the
		// delayed destroy.
		if (meshRenderer.enabled && Physics.Raycast(transform.position, v0, out hit, nextMove, castMask))
		{
			meshRenderer.enabled = false;
			GameObject.DestroyObject(gameObject, 1f);

			if ((hit.transform.parent) && (hit.transform.parent.tag == "Switch"))
			{
				Switch sw = hit.transform.parent.GetComponent<Switch>();
				// Only switches without a key that are still closed are opened.
				if (sw.key == String.Empty && !sw.IsOpened())
					sw.Open();
			}

			if (hit.collider.tag == "Water")
			{
				GameObject.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"), hit.point, Quaternion.identity); 
				GameObject.Instantiate(Resources.Load("Prefabs/Effects/waterSplash"), hit.point, Quaternion.Euler(0, UnityEngine.Random.Range(0,360), 0));
				GameObject.Instantiate(Resources.Load("Prefabs/Utils/lightWaterSplashSound"), hit.point, Quaternion.identity);
			}
			else if (meshRenderer.name == "arrow")
			{
				GameObject.Instantiate(Resources.Load("Prefabs/Effects/Particles/zenSmoke"), hit.point, Quaternion.identity);
				GameObject.Instantiate(Resources.Load("Prefabs/Utils/punchSound"), hit.point, Quaternion.identity);

				if (Utils.GetPlayer(hit.collider.gameObject))
				{
					Utils.GetPlayer(hit.collider.gameObject).GetComponent<MainCharacterControl>().Damage(1f, v0.normalized*7, -1, String.Empty);
				}
				else if ((guard = Utils.GetGuard(hit.collider.gameObject)))
					guard.GetComponent<Ia>().SetDamage(5f, v0.normalized*7, -1, String.Empty);
			}
			else if (meshRenderer.name == "slingStone")
			{
				GameObject.Instantiate(Resources.Load("Prefabs/Effects/Particles/slingStoneBreak"), hit.point, Quaternion.identity);

				Collider[] colliders = Physics.OverlapSphere(hit.point, 10f);
				foreach (Collider c in colliders)
				{
					if ((guard = Utils.GetGuard(c.gameObject)))
					{
						Debug.Log("heard by " + c.name);
						if (guard == Utils.GetGuard(hit.collider.gameObject))
							guard.GetComponent<Ia>().SetDamage(0f, v0.normalized*3, -1, String.Empty);
						else
							guard.GetComponent<Ia>().SetWonderState(hit.point);
					}
				}
			}
		}
		else if (meshRenderer.enabled)
		{
			float k = 30f;
			// Gravity ramps in past range: 15 units beyond range gives half gravity, and 30 or
			// more gives full gravity.
			float angleGravity = Mathf.Min((distance - range) / k, 1.0f);

			if (distance > range)
				v0 += Physics.gravity * angleGravity * Time.deltaTime;

			// Only horizontal travel counts toward range.
			distance += new Vector3(v0.x, 0, v0.z).magnitude * Time.deltaTime;

			transform.position += v0 * Time.deltaTime;
		}
	}
}
