using UnityEngine;

/*
 * Holds the animation at its start for a delay given by the object's z position
 * 
 */
public class AnimationOffset : MonoBehaviour {

	float t0;
	Animation anim;

	// Use this for initialization
	void Start () {
		t0 = Time.time;
		anim = GetComponentInChildren<Animation> ();
	}
	
	// Update is called once per frame
	void FixedUpdate () {
	
		if(Time.time - t0< transform.position.z)
		{
			anim.Rewind();
		}
	}
}
