using UnityEngine;

public class HeroEvents : MonoBehaviour {
	
	MainCharacterControl heroControl;

	// Use this for initialization
	void Start () {
		heroControl = Utils.GetTopParent(gameObject).GetComponent<MainCharacterControl> ();
	}

	// Update is called once per frame
	void Update () {
	}

	void GetBackBo() {
		heroControl.GetBackBo();
	}
}
