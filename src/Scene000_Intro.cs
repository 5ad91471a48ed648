/*
 * Runs the intro cutscene. Scene000Init puts the hero on the boat under a cutscene camera, starts
 * the intro theme and hides the HUD. Scene000PlayerStartsRunning unparents the hero so he can run.
 * Scene000End restores the pose cached in Start, the main camera, the HUD and the music, then
 * opens the tuto000 dialog. Nothing in this class calls these steps. Init must come first because
 * it fills the camera and boat references. OnGUI fades the title in or out, following the two
 * title steps.
 */
using UnityEngine;

public class Scene000_Intro : MonoBehaviour {
	// refs
	Camera camera0;
	GameObject boat;
	Camera mainCamera;
	GameObject player;
	
	// init pos
	Vector3 playerPos;
	Quaternion playerRot;
	Transform playerParent;
	
	// title
	float alphaTitle;
	bool show;
	GUISkin skin;
	
	// Use this for initialization
	void Start () {			
		player = GameObject.FindGameObjectWithTag("Player");			

		if(player) {			
			playerPos = player.transform.position;
			playerRot = player.transform.rotation;
			playerParent = player.transform.parent;
		}

		mainCamera = Camera.main;
		
		skin = (GUISkin)Resources.Load("GUISkins/basicTheme");		
	}
	
	// Update is called once per frame
	void Update () {
		if(!player) {			
			// Retries the lookups every frame until a Player exists, so the cached pose may be
			// taken later than scene load.
			Start();
		}
	}
	
	void Scene000Init() {
		// ref init
		if(!camera0) {
			// Created once, then reused if the init step runs again.
			camera0 = Utils.Instantiate(Resources.Load("Prefabs/Utils/cutSceneCamera")).camera;	
		}
			
		if(!boat) {
			boat = GameObject.FindGameObjectWithTag("EarthShip");
		}
		
		Debug.Log("Scene000_Init");
		
		// set scene gs
		GameManager.SetCutSceneInGameState();
		
		// set scene cam
		Utils.SetActiveCamera(camera0);
		
		camera0.animation.Play("scene000_cameraFollow");
		boat.animation.Play();
		
		// set time of day
		DayManager.Get().normalizedTime = 0.4f;
		
		// disable hud
		GameObject.FindGameObjectWithTag("HUDManager").GetComponent<HUDManager>().enabled = false;
		
		// parent hero to boat
		player.transform.parent = boat.transform;
		// These offsets are in the boat's local space, so the hero rides along with the boat's
		// animation.
		player.transform.localPosition = new Vector3(-2, 1, 7.9f);
		player.transform.localRotation = Quaternion.Euler(0, 0, 0);
		
		// play content and intro theme
		MusicManager.Get().AddMusic("introTheme", 10, false);
	}
	
	void Scene000BoatArrives() {
		Debug.Log("boat arrives - seems to lag the video");
	}
	
	void Scene000PlayerStartsRunning() {
		// unparent hero
		player.transform.parent = playerParent;
		player.animation.Play("scene000_heroRuns");
	}
	
	void Scene000End() {	
		// unparent hero
		player.animation.Stop();
		player.transform.parent = playerParent;
		player.transform.position = playerPos;
		player.transform.rotation = playerRot;
		
		// set active cam back to main cam
		Utils.SetActiveCamera(mainCamera);

		GameObject.FindGameObjectWithTag("HUDManager").GetComponent<HUDManager>().enabled = true;
		
		MusicManager.Get().RemoveMusic("introTheme");
		
		// link pop and engage in dialog
		MasterManager.GetDialogPlayer().Play("tuto000");
	}
	
	void Scene000DisplayTitle() {
		show = true;
	}
	
	void Scene000HideTitle() {
		show = false;
	}
	
	void OnGUI()
	{
		int w = Screen.width;
		int h = Screen.height;
		float ff = MasterManager.fontFactor * h;
		
		
		GUI.skin = skin;

		int fontSize0 = GUI.skin.label.fontSize;
		Color color0 = GUI.skin.label.normal.textColor;
			
      	GUI.skin.label.fontSize = (int)(ff * 140);
		
		if(show) {
			// Fades by a quarter per second, so a full fade in or out takes four seconds.
			alphaTitle += Time.deltaTime / 4.0f;
		}
		else {
			alphaTitle -= Time.deltaTime / 4.0f;
		}
		
		alphaTitle = Mathf.Clamp(alphaTitle, 0.0f, 1.0f);
		
		GUI.depth = 25;
		GUI.skin.label.normal.textColor = new Color(1, 1, 1, alphaTitle);
		
		
		Utils.OutlinedLabel(new Rect(0.17f * w, 0.1f * w, 0.8f * w, 0.8f * w), "World of Thieves");
		// Restores the shared skin's label style so other GUI drawn with this skin is unaffected.
		GUI.skin.label.normal.textColor = color0;
		GUI.skin.label.fontSize = fontSize0;
	}
}
