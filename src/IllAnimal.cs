/*
 * While ill, the animal's skin marking fades in; when cured, it fades out. The first cure is saved
 * in SaveData under the object's full name and plays an effect burst. When the object is enabled
 * again, the saved entry keeps it cured.
 */
using UnityEngine;

public class IllAnimal : MonoBehaviour {
	public bool isIll;
	public int reward = 10;
	private float tattooPower;
	private Material material;
	// Use this for initialization
	void Start () {
	   	material = GetComponentInChildren<SkinnedMeshRenderer>().material;
	}
	public void SetCured() {
		if (isIll) {
			// The saved key makes the effect burst play only on the first cure of this object.
			if (!SaveData.items.ContainsKey(Utils.GetFullName(gameObject))) {
				SaveData.items.Add(Utils.GetFullName(gameObject), "cured");
				for (int i = 0; i < 8; i++) {
		            Utils.Instantiate("Prefabs/Effects/darkTrail", transform.position, Random.rotationUniform);
	            }
			}
		}
        isIll = false;
	}
	// Update is called once per frame
	void Update () {
		float target = isIll ? 1 : 0;
		// Moves 2% of the remaining gap each frame (0.02, then 0.0396 toward 1), so the fade speed
		// depends on the frame rate.
		tattooPower = Mathf.Lerp(tattooPower, target, 0.02f);
		material.SetFloat("_TattooPower", tattooPower);
	}
	
	
	void OnEnable() {  
		if (SaveData.items.ContainsKey(Utils.GetFullName(gameObject))) {
			isIll = false;
		}
    }
}
