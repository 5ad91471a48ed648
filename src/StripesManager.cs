/*
 * Draws black bars at the top and bottom of the screen. They grow while a fade runs, outside the
 * game state, or during a cutscene or dialog, and shrink otherwise.
 */
using UnityEngine;

public class StripesManager : MonoBehaviour 
{	
	private float blackStripesFactor;
	[HideInInspector]
	public float stripeLengthFactor = 0.08f;
	public Texture blackTex;
	private float lastTime;
	
	void Start () {
		lastTime = Time.realtimeSinceStartup;
	}
	
	void Update () 
	{

	}
	
	void OnGUI() {
		int width = Screen.width;
		int height = Screen.height;
		
		float now = Time.realtimeSinceStartup;
		float deltaTime = now - lastTime;
		lastTime = Time.realtimeSinceStartup;
		float targetFactor = 0f;

		if (FadeScreenManager.Get ().GetFactor() < 1 || GameManager.GetGameState() != GameManager.GameState.Game)
			targetFactor = 1f;
		else if (GameManager.GetInGameState () == GameManager.InGameState.Cutscene || GameManager.GetInGameState () == GameManager.InGameState.Dialog)
			targetFactor = 1f;

		// Real time keeps the easing moving at time scale zero; each call closes about deltaTime x
		// 8 of the gap, around 13% at 60 calls per second.
		blackStripesFactor = Mathf.Lerp (blackStripesFactor, targetFactor , deltaTime * 8f);

		// At 1080 pixels high each bar reaches 0.08 x 1080 = 86.4 pixels.
		float stripeLength = stripeLengthFactor * height;
		GUI.depth = 20;
		GUI.DrawTexture(new Rect(0,0,width,stripeLength * blackStripesFactor), blackTex);
		GUI.DrawTexture(new Rect(0,height - stripeLength * blackStripesFactor,width,stripeLength * blackStripesFactor), blackTex);
	}
}
