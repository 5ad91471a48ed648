/*
 * Draws a full-screen texture whose alpha ramps over fadeLength seconds, covering the screen after
 * FadeOut and clearing it after FadeIn. GetFactor returns one minus that alpha, so 0 means covered
 * and 1 clear; it is refreshed only in OnGUI. The object survives scene loads.
 */
using UnityEngine;

public class FadeScreenManager : MonoBehaviour {
	
	public Texture2D fadeScreen;
	float timeStart;
	bool fadingOut;
	public float fadeLength = 4f;
	public float fadeBlackTime = 1f;
	float fadeFactor;
	// Use this for initialization
	void Start () {
		// With fadingOut false by default, the screen clears from Start over fadeLength seconds,
		// without the fadeBlackTime hold.
		timeStart = Time.time;
		DontDestroyOnLoad(gameObject);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	public float GetFactor() {
		return fadeFactor;
	}
	public static FadeScreenManager Get()
	{
		GameObject go = GameObject.FindGameObjectWithTag("FadeScreenManager");
		if(go == null) {
			go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Utils/Managers/fadeScreenManager"));
		}
		return go.GetComponent<FadeScreenManager>();
	}
	public void FadeOut()
	{
		fadingOut = true;
		timeStart = Time.time;
	}
	public void FadeIn() {
		fadingOut = false;
		// Starting the clock fadeBlackTime ahead keeps progress clamped at 0, so the screen stays
		// covered first: with the defaults, FadeIn at time 10 stays opaque until 11 and is clear
		// at 15.
		timeStart = Time.time+fadeBlackTime;
	}
	void OnGUI() {
		// Draw the fade texture over the whole screen
		GUI.depth = 5;
		float fadeProgress = (Time.time-timeStart)/fadeLength;
		fadeProgress = Mathf.Clamp(fadeProgress, 0f, 1f);
		if(fadingOut) {
			GUI.color= new Color(1f, 1f, 1f, fadeProgress);
			fadeFactor = 1f-fadeProgress;
		}
		else {
			GUI.color= new Color(1f, 1f, 1f, 1f-fadeProgress);
			fadeFactor = fadeProgress;
			
		}
		GUI.DrawTexture (new Rect(-10,-10,Screen.width+20,Screen.height+20),fadeScreen,ScaleMode.StretchToFill);
	}
}
