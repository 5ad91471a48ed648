/*
 * Records that a goal was reached and the Time.time of the first SetReached call; later calls keep
 * that first time.
 */
using UnityEngine;

public class Goal : MonoBehaviour {

	private bool reachedStatus = false;
	private float reachedTime;

	public void SetReached()
	{
		Debug.Log ("GoOOOOOOOOOOOOOOOooooooaAAAAAAAALLLll");
		if (!reachedStatus) {
						reachedTime = Time.time;
				}
		reachedStatus = true;

	}

	public bool GetReachedStatus() {
		return reachedStatus;
	}

	public float GetReachedTime(){
		return reachedTime;
	}

	void Start () {
		
	}
	
	void Update () {
		
	}
}
