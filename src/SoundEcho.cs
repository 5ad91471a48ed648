/*
 * Spawns an expanding, fading sound wave that alerts guards it touches. Calm or wondering guards
 * turn toward its centre, and a wave of type sleep puts calm guards to sleep instead.
 */
using UnityEngine;

public class SoundEcho : MonoBehaviour {

	public float radius = 30f;
	public string type;
	Material material;

	// Use this for initialization
	void Start () 
	{
		transform.localScale = Vector3.zero;
		material = GetComponentInChildren<MeshRenderer>().material;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Grows 25 units per second, so a wave of radius 25 lasts one second and is half
		// transparent at scale 12.5.
		transform.localScale += Vector3.one * 25f * Time.deltaTime;
		material.SetFloat ("transparency", 100f - transform.localScale.x / radius * 100f);

		if (transform.localScale.x >= radius)
			Destroy (gameObject);
	}

	void OnDestroy ()
	{
		Destroy (material);
	}

	void OnTriggerEnter (Collider c)
	{
		// Hit a guard's collider
		GameObject guard;
		if (guard = Utils.GetGuard(c.gameObject))
		{
			// Make the Guard handle the sound
			Ia ia = guard.GetComponent<Ia>();
			if (ia.GetState() == Ia.State.Normal && type == "sleep")
			{
				ia.SetSleepState (Vector3.zero);
			}
			// The Sound wave is audible from the Guard
			else if (ia.GetState () == Ia.State.Normal || ia.GetState() == Ia.State.Wonder)
			{
				ia.SetWonderState (transform.position);
			}
		}
	}
}
