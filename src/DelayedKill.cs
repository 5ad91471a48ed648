using UnityEngine;

/**
 * Utility class: Kill the object after [delay] seconds
 */
public class DelayedKill : MonoBehaviour {

	public float delay;
	
	void Start () {
		Destroy (gameObject,delay);
	}
	
	void Update () {
		
	}
}
