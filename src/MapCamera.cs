/*
 * Builds a hidden top-down orthographic camera that draws into a 1024x1024 render texture for the
 * map. Start creates it disabled, so it renders only when Update calls RenderWithShader while the
 * link menu shows page 2. On other pages Update keeps the camera 1000 units above the player, and
 * the scroll wheel zooms it on every page.
 */
using UnityEngine;

public class MapCamera : MonoBehaviour 
{
	private GameObject mapCamera;
	public Shader mapShader;
	private RenderTexture texture;

	private GameObject player;
		
	public Camera GetCamera()
	{
		// The camera object is created only in Start, so calling this earlier reads an unassigned
		// field.
		return mapCamera.camera;
	}

	// Use this for initialization
	void Start () 
	{
		texture = new RenderTexture (1024, 1024, 16);
					
		mapCamera = new GameObject ();
		mapCamera.AddComponent<Camera>();	
		mapCamera.camera.isOrthoGraphic = true;
		mapCamera.camera.orthographicSize = 15;
		mapCamera.camera.useOcclusionCulling = false;
		mapCamera.camera.targetTexture = texture;
		DontDestroyOnLoad(mapCamera);
		mapCamera.transform.rotation = Quaternion.Euler(90,0,0);
		mapCamera.transform.position = new Vector3 (0, 1000, 0);
		mapCamera.camera.nearClipPlane = 1;
		mapCamera.camera.farClipPlane = 999.9f;
		mapCamera.camera.clearFlags = CameraClearFlags.SolidColor;
		mapCamera.camera.backgroundColor = new Color(0,0,0,0.5f);
		// Disabled so Unity never renders it on its own; frames come only from the explicit render
		// in Update.
		mapCamera.camera.enabled = false;
		mapCamera.camera.SetReplacementShader(mapShader, "");
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (!player)
		{
			player = GameObject.FindGameObjectWithTag("Player");
		}
		
		if (!player)
			return;

		if (GameManager.GetInGameState() != GameManager.InGameState.LinkMenu || SaveData.menu.linkCurrentMenu != 2) 
		{
			mapCamera.transform.position = new Vector3(player.transform.position.x,1000,player.transform.position.z);
			mapCamera.camera.aspect = 1;
		}

		//Quel zoom pour voir cool
		mapCamera.camera.orthographicSize *= (-Input.GetAxis ("Mouse ScrollWheel") + 3)/2.0f - 0.5f;
		// A scroll value s gives a factor of 1 - s/2. With s = 0 the size is kept, s = 0.1
		// multiplies it by 0.95 to zoom in, and s = -0.1 multiplies it by 1.05.
		mapCamera.camera.orthographicSize = Mathf.Clamp (mapCamera.camera.orthographicSize, 3, 300);
		
		//quel layer cacher
		//dans quoi on escamote le masque a ignorer
		mapCamera.camera.cullingMask = ~Utils.mapCullMask; 
		
		mapCamera.camera.backgroundColor = new Color(0,0,0,0.5f);
		
		Shader.SetGlobalColor(Shader.PropertyToID("_MapColor"),new Color(0.075f, 0.0375f, 0.0f, 1.0f));

		if (GameManager.GetInGameState () == GameManager.InGameState.LinkMenu && SaveData.menu.linkCurrentMenu == 2)
		{
			mapCamera.camera.RenderWithShader(mapShader, "RenderType");
		}
		mapCamera.camera.clearFlags = CameraClearFlags.SolidColor; //moche mais vital pour fonctionner
	}
	
}
