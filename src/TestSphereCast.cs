/*
 * Debug helper. Gizmos draw the fixed cast origin, the direction line and the sphere radius; each
 * left click runs a physics sphere cast along that path and logs the hit; the GUI shows the prompt
 * and the elapsed time.
 */
using UnityEngine;

public class TestSphereCast : MonoBehaviour {

	Vector3 pos = new Vector3(-1.9729f,1.5301f,4.7043f);
	Vector3 direction = new Vector3(-0.1497f,0.1426f,-0.9784f);
	float length = 3.5f;
	float radius = 0.27f;

	void Start () {
	
	}
	void OnDrawGizmos()
	{
		Debug.DrawLine(pos, pos+direction*length, Color.green, 3);
		Debug.DrawLine(pos+direction*length, pos+direction*(length*0.9f)+Vector3.up*0.35f, Color.green, 3);
		Gizmos.DrawWireSphere(pos,radius);
	}

	void TestSphereCastFunction()
	{
		Debug.Log("Banzai :) ");
		Debug.Log("Before Sphere Cast");
		RaycastHit hit;
		
		if(Physics.SphereCast(pos,radius,direction,out hit,length))
		{
			Debug.Log("hit at "+hit.point+" "+hit.normal);
			// A hit that reports a zero point and a zero normal also gets a warning, though its
			// normal line is still drawn.
			if(hit.point==Vector3.zero&&hit.normal==Vector3.zero)
			{
				Debug.LogWarning("Bad Sphere Cast Result");
			}
			Debug.DrawLine(hit.point, hit.point+hit.normal, Color.red,3);
		}else {
			Debug.Log("No Hit");
		}
		Debug.Log("After Sphere Cast");
	}

	void Update () {
		
		if(Input.GetMouseButtonDown(0))
		{
			TestSphereCastFunction();
		} 
	}
	
	void OnGUI()
	{
		GUI.Label(new Rect (0, 0, Screen.width, Screen.height), "Left click to cast the sphere"+"\n"+"Alive for "+Time.time+" s");
	}
}
