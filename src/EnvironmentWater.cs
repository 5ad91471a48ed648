/*
 * Scrolls a water material's _Offset every frame and passes it the night factor.
 */
using UnityEngine;

public class EnvironmentWater : MonoBehaviour {
	public bool sleeping;

	public Vector4 offsetMove = new Vector4(0, -0.5f, 0, 0);

	Vector4 offset = Vector2.zero;

	// Use this for initialization
	void Start () {
		if(sleeping) {
			// Sleeping water uses its own drift of (-0.05, -0.085, 0, 0.1) per second, sent to the
			// shader unchanged.
			offsetMove = new Vector4(10.0f, 17.0f, 0.0f, -20.0f) * -0.005f;
		}
	}
	
	// Update is called once per frame
	void Update () {	
		renderer.material.SetFloat("_NightFactor", DayManager.Get().GetNightFactor());
		
		if(!sleeping) {
			offset += offsetMove * Time.deltaTime;
	
			// Awake water sends x and y twice, with y scaled by 1.78 in the first half of the
			// vector and by 1.37 in the second.
			renderer.material.SetVector("_Offset", new Vector4(offset.x, offset.y * 1.78f, offset.x, offset.y * 1.37f));
		}
		else {					
			offset += offsetMove * Time.deltaTime;
	        
			renderer.material.SetVector("_Offset", offset);
		} 
	}
}
