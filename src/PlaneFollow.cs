/*
 * Keeps this object under the active camera on X and Z while holding its own height. It looks the
 * camera up again whenever it is missing or disabled.
 */
using UnityEngine;

public class PlaneFollow : MonoBehaviour {

	private GameObject mainCamera;

	// Use this for initialization
	void Start () {
		mainCamera = Utils.GetActiveCamera();
	}
	
	// Update is called once per frame
	void Update () {
		if(!mainCamera || !mainCamera.camera.enabled) {			
			mainCamera = Utils.GetActiveCamera();
		}
		
		if(mainCamera) {
	    	transform.position = new Vector3(mainCamera.transform.position.x, transform.position.y, mainCamera.transform.position.z);		
		}
	}
}
