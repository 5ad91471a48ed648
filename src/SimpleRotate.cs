using UnityEngine;

/// <summary>
/// Spins the object about one chosen Euler axis from a random start angle, adding speed degrees per
/// second. At the default of 0.2, one turn takes 30 minutes.
/// </summary>
public class SimpleRotate : MonoBehaviour {
	public enum Axis {X, Y, Z};
	public Axis axis = Axis.Y;

	public float speed = 0.2f;

	private float r;
	private Vector3 euler;

	// Use this for initialization
	void Start () {
		r = Random.Range(0.0f, 360.0f);
		euler = transform.eulerAngles;

		if(axis == Axis.Y) {
			Quaternion.Euler( transform.rotation.x, r, transform.rotation.z);
		}
		else if(axis == Axis.X) {
			Quaternion.Euler( r, transform.rotation.y, transform.rotation.z);
		}
		else {		
			Quaternion.Euler(transform.rotation.x, transform.rotation.y, r);
		}
	}
	
	// Update is called once per frame
	void Update () {
		r += speed * Time.deltaTime;
	
		if(axis == Axis.Y) {
			// The other two Euler angles stay as they were at the start.
			transform.rotation = Quaternion.Euler( euler.x, r, euler.z);
		}
		else if(axis == Axis.X) {
			transform.rotation = Quaternion.Euler( r, euler.y, euler.z);
		}
		else {		
			transform.rotation = Quaternion.Euler(euler.x, euler.y, r);
		}
	}
}
