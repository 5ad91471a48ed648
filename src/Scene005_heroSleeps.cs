/*
 * Runs the hero-sleeps cutscene. Scene005Init spawns a cutscene camera under heroHome, plays its
 * zoom-out, sets the time of day and puts the hero to sleep at frame_heroSleeps. Scene005LinkRings
 * spawns a ring effect at the Link. Scene005End wakes the hero at frame_heroStart and opens the
 * talGetLink dialog. Nothing here calls these steps, and Init must run first because it creates
 * the camera.
 */
using UnityEngine;

public class Scene005_heroSleeps : MonoBehaviour {
	// refs	
	Camera camera0;
	Camera mainCamera;
	GameObject player;

	// Use this for initialization
	void Start () {
		player = GameObject.FindGameObjectWithTag("Player");			
		mainCamera = Camera.main;
	}
	
	// Update is called once per frame
	void Update () {
		if(!player) {			
			Start();
		}
	}
	
	void Scene005Init() {	
		// ref init
		if(!camera0) {
			camera0 = Utils.Instantiate(Resources.Load("Prefabs/Utils/cutSceneCamera")).camera;	
			
			// parent cam to hero home
			camera0.transform.parent = GameObject.Find("heroHome").transform;
		}

		Debug.Log("Scene005_Init");
		
		// set scene gs
		GameManager.SetCutSceneInGameState();

		// set scene cam
		Utils.SetActiveCamera(camera0);
		
		camera0.animation.Play("scene005_cameraZoomOut");
		
		// set time of day
		DayManager.Get().normalizedTime = 0.4f;
		
		// set hero position		
		player.transform.position = GameObject.Find("heroHome/frame_heroSleeps").transform.position;
		// Tilts the hero 90 degrees about X relative to the marker's rotation.
		player.transform.rotation = GameObject.Find("heroHome/frame_heroSleeps").transform.rotation * Quaternion.Euler(90.0f, 0, 0);
		
		// reset cam control
		mainCamera.GetComponent<MouseCameraControl>().InitPosition();
		
		// activate hero sleep
		player.GetComponent<HeroCutsceneControl>().StartSleep();
	}

	void Scene005LinkRings() {
		// Spawned 0.1 units above the Link-tagged object with no rotation. It is not parented, so
		// it stays where it was spawned if the Link moves.
		Instantiate(Resources.Load("Prefabs/Effects/Particles/dring"), GameObject.FindGameObjectWithTag("Link").transform.position + Vector3.up * 0.1f, Quaternion.identity);
	}	
	
	void Scene005End() {	
		// deactivate hero sleep
		player.GetComponent<HeroCutsceneControl>().EndSleep();
		
		// set hero position
		player.transform.position = GameObject.Find("heroHome/frame_heroStart").transform.position;
		player.transform.rotation = GameObject.Find("heroHome/frame_heroStart").transform.rotation * Quaternion.Euler(90.0f, 0, 0);
		
		// reset cam control
		mainCamera.GetComponent<MouseCameraControl>().InitPosition();
		
		// link engages talk
		MasterManager.Get().GetComponent<DialogPlayer>().Play("talGetLink");
	}
}
