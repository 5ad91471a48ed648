/*
 * Keeps this object across scene loads, and destroys it at once if another object already shares
 * its tag.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour {

	public bool deleteDuplicates = true;
	
	void Awake () {
		DontDestroyOnLoad (gameObject);
		
		if (deleteDuplicates && GameObject.FindGameObjectsWithTag (tag).Length > 1)
			DestroyImmediate ( gameObject );
	}
	
	void Update () {
		
	}
}
