using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public class MasterManager : MonoBehaviour 
{
	
	public GUISkin skin;
	public Texture2D cursor;
	public bool showDevNotif = true;
	public bool backgroundZoneLoad = true;
 	public float masterVolume = 0.1f;

	[HideInInspector]
	public bool usingGamepad = false;

	[HideInInspector]
	public bool showMap = false;

	public float masterSoundVolume;
	public float masterMusicVolume;

	[HideInInspector]
	public float currentMusicVolume = 0.0f;
	
	private float lastDeltaTime = 0.0f;
	private float lastUpdateTime = 0.0f;

	private float highestDeltaTime = 0.0f;
	private int gcCollectPeriod = 30;

	public Localization globalLocalization;
	AsyncOperation async;
	
	public static float fontFactor = 0.001015625f;
	
	 IEnumerator DelayedMainMenu()
	{
		yield return new WaitForSeconds(0.05f);
		
		MenuManager.Get().RunMainMenu();
	}
	
	void Awake()
	{
		Debug.Log("MasterManager Starts");
		Application.targetFrameRate = 60;
	
		if (GameObject.FindGameObjectsWithTag("MasterManager").Length > 1)
		{
			DestroyImmediate(gameObject);
			return;
		}
		
		DayManager.Get().transform.parent = transform;
		WeatherManager.Get().transform.parent = transform;
	 	HUDManager.Get().transform.parent = transform;
		ControlManager.Get().transform.parent = transform;
		StoryManager.Get().transform.parent = transform;
		GameManager.Get().transform.parent = transform;
		MenuManager.Get().transform.parent = transform;
		LevelManager.Get().transform.parent = transform;
		NotificationManager.Get().transform.parent = transform;
		PathFindingManager.Get().transform.parent = transform;
		FadeScreenManager.Get().transform.parent = transform;		
		MusicManager.Get().transform.parent = transform;
		
		globalLocalization = new Localization();
		
		globalLocalization.LoadFromString(((TextAsset)Resources.Load("Texts/globalLocalization")).text);
		
		masterVolume = 1.0f;
		masterSoundVolume = 1.0f;
		masterMusicVolume = 1.0f;
		lastUpdateTime = Time.realtimeSinceStartup;
		
		if(!PlayerPrefs.HasKey("Language"))
		{
			PlayerPrefs.SetInt("Language", 1);
			PlayerPrefs.Save();
		}

		Application.backgroundLoadingPriority = ThreadPriority.Low;

		if(!Camera.main)
		{
			Instantiate(Resources.Load("Prefabs/Utils/mainCamera"));
		}


		if (Application.isEditor || Debug.isDebugBuild) 
		{
			StoryManager.Get().LoadLevel(Application.loadedLevelName);
		}
		else 
		{
			OnLevelWasLoaded(0);
		}
	}
	
	public static MasterManager Get()
	{
		GameObject g = GameObject.FindGameObjectWithTag("MasterManager");
		if (g == null)
		{
			g = (GameObject)(Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager")));
		}
		return g.GetComponent<MasterManager>();
	}
	
	public static DialogPlayer GetDialogPlayer()
	{
		return MasterManager.Get().GetComponent<DialogPlayer>();
	}

	void Update()
	{
		lastDeltaTime = (Time.realtimeSinceStartup - lastUpdateTime);
		lastUpdateTime = Time.realtimeSinceStartup;

		if(lastDeltaTime > highestDeltaTime)
		{
			highestDeltaTime = lastDeltaTime;
		}

		masterVolume = Mathf.Clamp(masterVolume, 0, 1);
		masterSoundVolume = Mathf.Clamp(masterSoundVolume, 0, 1);
		masterMusicVolume = Mathf.Clamp(masterMusicVolume, 0, 1);

		AudioListener.volume            = FadeScreenManager.Get().GetFactor() * masterSoundVolume * masterVolume;
		currentMusicVolume = FadeScreenManager.Get().GetFactor() * masterMusicVolume * masterVolume;

		if(GameManager.GetGameState() == GameManager.GameState.Game)
			SaveData.playedTime += Time.deltaTime;
		
		if(GameManager.GetGameState() == GameManager.GameState.Loading || FadeScreenManager.Get().GetFactor() < 1.0f) return;

		
		if (Input.GetKeyDown(KeyCode.F1) && Debug.isDebugBuild) 
		{
			DateTime c = DateTime.Now;					
			string name = c.Year + c.Month.ToString("D2") + c.Day.ToString("D2") + "_" + c.Hour.ToString("D2") + c.Minute.ToString("D2") + c.Second.ToString("D2") + ".png";			
			
			Application.CaptureScreenshot("D:\\tmp\\screenshots\\" + name);
		}
		

		if(Input.GetKeyDown(KeyCode.F2)) 
		{
			DepthOfFieldScatter d = Camera.main.GetComponent<DepthOfFieldScatter>();
			
			if(d != null)
			{
				d.enabled = !d.enabled;
			}
			
			Bloom b = Camera.main.GetComponent<Bloom>();
			
			if(b != null)
			{
				b.enabled = !b.enabled;
			}
		}
		
		if(Input.GetKeyDown(KeyCode.P) && Debug.isDebugBuild) 
		{
			Debug.Break();
		}
		
		if (Input.GetKeyDown(KeyCode.F4) && Debug.isDebugBuild)
		{
			SaveData.hero.money += 1000;
		}
				
		if (Input.GetKeyDown(KeyCode.F5) && Debug.isDebugBuild)
		{
			SaveData.hero.lifeMax = 100f;
			SaveData.hero.life = 100f;
			
			SaveData.hero.climbForceMax = 10000;
			SaveData.hero.climbForce = 10000;
			

			NotificationManager.Get().AddNotif(globalLocalization.GetLine("godMode"));					
		}	
		
		if (Input.GetKeyDown(KeyCode.F6) && Debug.isDebugBuild)
		{
			if(!SaveData.story.ContainsKey("linkFound"))
			{
				SaveData.story.Add("linkFound", string.Empty);
			}		
	
			if(!SaveData.inventory.ContainsKey("link"))
			{
				SaveData.inventory.Add("link", string.Empty);
			}		
			
			SaveData.hero.swimEnabled = true;
	
			SaveData.hero.EnableItem(ItemName.Bo);
			SaveData.hero.EnableItem(ItemName.Arrow);
			SaveData.hero.EnableItem(ItemName.Stones);
			SaveData.hero.EnableItem(ItemName.Grapple);
			SaveData.hero.EnableItem(ItemName.Bomb);
			SaveData.hero.EnableItem(ItemName.RegenFruit);
			SaveData.hero.EnableItem(ItemName.Flute);
			
			SaveData.hero.items[(int)ItemName.Arrow].ammo = 200;
			SaveData.hero.items[(int)ItemName.Bomb].ammo = 200;
			SaveData.hero.items[(int)ItemName.Grapple].range = 5000;
			SaveData.hero.items[(int)ItemName.RegenFruit].ammo = 20;
			
			SaveData.controls.primary = ItemName.Bo;

			NotificationManager.Get().AddNotif(globalLocalization.GetLine("godMode"));					
		}	
		
		if (Input.GetKeyDown(KeyCode.F7))
		{
			highestDeltaTime = 0.0f;
		}		
		
		if (Input.GetKeyDown(KeyCode.F9))
		{
			currentMusicVolume = 0.0f;
		}					
		
#if !MOBILE
		if(Input.GetButtonDown("Start"))
		{
			if (GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() != GameManager.InGameState.LinkMenu)
			{					
				MenuManager.Get().RunInGameMenu();
			}
			else if(GameManager.GetGameState() == GameManager.GameState.Menu && MenuManager.Get().GetState() != MenuManager.MenuState.Main)
			{
				MenuManager.Get().QuitMenu();
			}
			
		}
#endif
		
	}
	
	void OnGUI()
	{		
		int w = Screen.width, h = Screen.height;
				
		GUI.skin = skin;
		GUI.depth = 2;

		GUI.skin.label.alignment = TextAnchor.LowerRight;
		GUI.skin.label.fontSize = (int)(fontFactor * 25 * h);
		
		string text = string.Empty;
		
		text += lastDeltaTime.ToString("f3") + " (" + (1.0f/lastDeltaTime).ToString("f1") + " fps) - ";
		text += highestDeltaTime.ToString("f3") + " (" + (1.0f/highestDeltaTime).ToString("f1") + " fps)";
		
		if(showDevNotif)
		{
			text += "\n" + globalLocalization.GetLine("gameUnderDev");
		}	

		Utils.OutlinedLabel(new Rect(0, 0, 0.99f * w, h - 0.01f * w), text);
		
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		
		if(!Screen.lockCursor)
		{
			GUI.depth = 6;
			GUI.DrawTexture(new Rect(Input.mousePosition.x, h - Input.mousePosition.y, 50, 50), cursor);
		}
		
	}
	
	void OnLevelWasLoaded(int level)
	{	
		if(Application.loadedLevelName == "titleMenu")
		{			
			StartCoroutine(DelayedMainMenu());
			Camera.main.transform.position = new Vector3(14.59f, 29.6f, -13.83f);
			Camera.main.transform.rotation = Quaternion.identity;
		}
		
		if(Application.loadedLevelName == "credits")
		{			
			Camera.main.transform.position = new Vector3(14.59f, 29.6f, -13.83f);
			Camera.main.transform.rotation = Quaternion.identity;
		}
		
	}

	
	public void DisableClothes()
	{					
		GameObject[] clothes = GameObject.FindGameObjectsWithTag("Cloth");
		
		foreach(GameObject go in clothes)
		{
			go.GetComponent<InteractiveCloth>().enabled = false;;
		}
	}
	
	public void EnableClothes()
	{		
		StartCoroutine(DelayedEnableClothes());
	}
	
	IEnumerator DelayedEnableClothes()
	{		
		
		yield return null;

		if(Time.timeScale > 0.00001f)
		{
			GameObject[] clothes = GameObject.FindGameObjectsWithTag("Cloth");
			string level = Utils.GetCurrentLevel();
			
			foreach(GameObject go in clothes)
			{
				if(Utils.GetTopParent(go).name.Contains(level) || Utils.GetTopParent(go).name == "dynamic")
				{
					go.GetComponent<InteractiveCloth>().enabled = true;
				}
			}
		}
	}
	



}
