using UnityEngine;

public class GrassTuftControl : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Animation anim = GetComponentInChildren<Animation> ();
		anim["grassTuft_001_wind_1_250"].speed = 0.5f;
		float f = Random.Range(0.5f,1.5f);
		transform.localScale = new Vector3 (f, f, f);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
