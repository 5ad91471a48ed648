/*
 * Handles level transitions and story-dependent content. The LoadLevel coroutine fades out, loads
 * the scene, activates its generated root and adds a sub-level picked from story flags. It then
 * spawns the camera, hero and sea if absent, runs the caller's callback, starts first-visit
 * dialogs or cutscenes and fades back in. The flags in SaveData.story both choose sub-levels and
 * record what has already played.
 */
using UnityEngine;
using System.Collections;

public class StoryManager : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		//Base flags
		SaveData.story.Add ("tutorial0", "");
		// Because every tutorial flag is set here and theEgg is completed, GetSubLevelName skips
		// all six thiefGuild tutorials and resolves heroHome to heroHome1.
		SaveData.story.Add ("tutorial1", "");
		SaveData.story.Add ("tutorial2", "");
		SaveData.story.Add ("tutorial3", "");
		SaveData.story.Add ("tutorial4", "");
		SaveData.story.Add ("tutorial5", "");
		SaveData.story.Add ("linkFound", "");
		SaveData.inventory.Add ("link", "");
		SaveData.hero.EnableMission ("theEgg");

		SaveData.inventory.Add ("egg", "");
		SaveData.story.Add ("griffonEggFound", "");
		SaveData.hero.MissionComplete ("theEgg");
		Debug.Log ("story starts");
	}

	/// <summary>
	/// In heroHome the spawn is the named one chosen by the crossedPontoon flag. Elsewhere it is
	/// the first tagged spawn whose parent name contains the scene name, for example a parent
	/// eagleIslandGenerated in eagleIsland. Returns null when nothing matches.
	/// </summary>
	private Transform GetLastLoadedSpawn(string tag)
	{
		GameObject[] spawns = GameObject.FindGameObjectsWithTag (tag);
		if (Application.loadedLevelName == "heroHome")
		{
			GameObject homeSpawn = null;
			if (SaveData.story.ContainsKey ("crossedPontoon"))
				homeSpawn = GameObject.Find ("heroHomeGenerated/playerSpawn_earthIslandPost");
			else
				homeSpawn = GameObject.Find ("heroHomeGenerated/playerSpawn_pontoon");
			if (homeSpawn)
				return homeSpawn.transform;
			return null;
		}
		foreach (GameObject spawn in spawns)
		{
			if(spawn.transform.parent != null)
			{
				if(spawn.transform.parent.name.Contains( Application.loadedLevelName ))
				{
					return spawn.transform; 
				}
			}
		}
		return null;
	}

	public void InstantiateMandatoryObjects()
	{
		Debug.Log ("Instantiate mandatory!");
		if( ! GameObject.FindGameObjectWithTag ("MainCamera") )
		{
			Instantiate( Resources.Load ("Prefabs/Utils/mainCamera") );
		}
		if (! GameObject.FindGameObjectWithTag ("Player") )
		{
			Debug.Log ("Instantiate Player");
			Transform spawn = GetLastLoadedSpawn("PlayerSpawn");
			if(spawn)
			{
				Vector3 resultPoint;
				RaycastHit resultHit;
				// Casts a 0.3-radius sphere from 1 unit above the spawn, up to 1 unit, against the
				// safe-place mask.
				bool success = Utils.RaySphereCast(spawn.position + Vector3.up, 0.3f, -transform.up, out resultHit, out resultPoint, 1f, Utils.utilsSafePlaceMask);
				if(!success)
				{
					// On a miss the point sits 0.3 above the spawn, so after the 0.3 subtraction
					// below the hero lands exactly on spawn.position.
					resultPoint = spawn.position + Vector3.up * 0.3f;
				}
				Debug.Log("At "+spawn.position+" = "+(resultPoint - Vector3.up * 0.3f));
				Instantiate (Resources.Load ("Prefabs/Characters/Hero/heroRoot"), resultPoint - Vector3.up * 0.3f, spawn.rotation);
				// Runs after the hero exists; Camera.main finds the MainCamera-tagged camera that
				// was ensured at the top of this method.
				Camera.main.GetComponent<MouseCameraControl>().InitPosition();
			}
			else
				Debug.Log("No spawn point found! Can't instantiate the player");
		}else
			Debug.Log ("Player is "+Utils.GetFullName(GameObject.FindGameObjectWithTag ("Player")));
		if( ! GameObject.FindGameObjectWithTag ("Sea") )
		{
			Debug.Log ("Instantiate Sea");
			Instantiate( Resources.Load ("Prefabs/Effects/waterPlan") );
		}else
			Debug.Log ("Sea is "+Utils.GetFullName(GameObject.FindGameObjectWithTag ("Sea")));
	}



	/* 
	 * Singleton methods
	 */
	public static StoryManager Get()
	{
		GameObject manager = GameObject.FindGameObjectWithTag("StoryManager");
		if (manager == null)
			manager = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/storyManager"));
		return manager.GetComponent<StoryManager> ();
	}

	public delegate void CallbackFinish();
	
	
	/* Utils for story events */
	private void LaunchDialog( string key )
	{
		// Plays only the first time; the key plus "Said" flag recorded after playing blocks later
		// calls.
		if (!SaveData.story.ContainsKey( key+"Said" ))
		{
			MasterManager.GetDialogPlayer().Play( key );
			SaveData.story.Add( key+"Said", "Said" );
		}
	}
	private void LaunchDialogNoCheck( string key )
	{
		// Plays on every call, while the flag is still recorded only once so a repeat call does
		// not add the key again.
		MasterManager.GetDialogPlayer().Play( key );
		if (!SaveData.story.ContainsKey( key+"Said" ))
		{
			SaveData.story.Add( key+"Said", "Said" );
		}
	}
	private void LaunchCutscene( string key )
	{
		// Same once-only rule for cutscenes, using the key plus "Seen".
		if( ! SaveData.story.ContainsKey( key+"Seen" ) )
		{
			Debug.Log ("Lauching "+key);
			CutSceneManager.Get().Play( key );
			SaveData.story.Add( key+"Seen", "Seen" );
		}
	}

	private void InitSequences( string level )
	{
		if (level == "thiefGuildTutorial000") 
		{
			LaunchCutscene("scene000");
		}
		else if (level == "thiefGuildTutorial001") 
		{
			LaunchDialog("tuto010");
		}
		else if (level == "thiefGuildTutorial002") 
		{
			LaunchDialog("tuto020");
		}
		else if (level == "thiefGuildTutorial003") 
		{
			LaunchDialogNoCheck("tuto030");
		}
		else if (level == "thiefGuildTutorial004") 
		{
			LaunchDialog("tuto040");
		}
		else if (level == "thiefGuildTutorial005") 
		{
			LaunchDialog("tuto050");
		}
		else if (level == "thiefGuildTutorialBo") 
		{
			LaunchDialogNoCheck("tutoBo");
		}
		else if (level == "thiefGuildTutorialSlingshot") 
		{
			LaunchDialogNoCheck("tutoSlingshot");
		}
		else if (level == "heroHome0") 
		{
			LaunchCutscene("scene005_heroSleeps");
		}
		else if (level == "eagleIsland0") 
		{
			LaunchDialog("renoEagleIslandStart");
		}
	}

	public string GetSubLevelName( string level )
	{
		if (level == "thiefGuild") 
		{
			// Checked in order, so the first missing flag wins: with tutorial0 and tutorial1 set
			// but not tutorial2, this returns thiefGuildTutorial002.
			if ( ! SaveData.story.ContainsKey( "tutorial0" ) )
			{
				return "thiefGuildTutorial000";
			}
			else if ( ! SaveData.story.ContainsKey( "tutorial1" ) )
			{
				return "thiefGuildTutorial001";
			}
			else if ( ! SaveData.story.ContainsKey( "tutorial2" ) )
			{
				return "thiefGuildTutorial002";
			}
			else if ( ! SaveData.story.ContainsKey( "tutorial3" ) )
			{
				return "thiefGuildTutorial003";
			}
			else if ( ! SaveData.story.ContainsKey( "tutorial4" ) )
			{
				return "thiefGuildTutorial004";
			}
			else if ( ! SaveData.story.ContainsKey( "tutorial5" ) )
			{
				return "thiefGuildTutorial005";
			}
			else if ( SaveData.story.ContainsKey("tutorialBoToDo")
			          &&  ! SaveData.story.ContainsKey( "tutorialBoDone" ) )
			{
				return "thiefGuildTutorialBo";
			}
			else if ( SaveData.story.ContainsKey("tutorialSlingshotToDo")
			          &&  ! SaveData.story.ContainsKey( "tutorialSlingshotDone" ) )
			{
				return "thiefGuildTutorialSlingshot";
			}
			else
			{
				return "thiefGuildDefault";
			}
		}

		else if ( level == "heroHome" )
		{
			if( ! SaveData.hero.IsMissionComplete("theEgg") )
			{
				return "heroHome0";
			}
			else
			{
				return "heroHome1";
			}
		}
		else if ( level == "eagleIsland")
		{
			if( ! SaveData.hero.IsMissionComplete("theEgg") )
			{
				return "eagleIsland0";
			}
		}

		// Null means no sub-level, as for eagleIsland once theEgg is complete and for any unlisted
		// level.
		return null;
	}

	public void LoadLevel( string levelName, CallbackFinish callback )
	{
		StartCoroutine (LoadLevelCoroutine (levelName, callback));

	}
	public void LoadLevel( string levelName)
	{
		Debug.Log ("LoadLEvel "+levelName);
		StartCoroutine (LoadLevelCoroutine (levelName, null));
		
	}


	private IEnumerator LoadLevelCoroutine( string levelName, CallbackFinish callback )
	{
		Debug.Log ("Start loadlevelCoroutine "+levelName);
		GameManager.SetLoadingGameState();
		FadeScreenManager fadeScript = FadeScreenManager.Get ();
		fadeScript.FadeOut ();
		Debug.Log ("Wait for "+fadeScript.fadeLength);
		yield return new WaitForSeconds (fadeScript.fadeLength );

		GameManager.SetPlayInGameState ();
		Application.LoadLevel (levelName);
		// Application.LoadLevel completes at the end of the frame, so this yield lets the new
		// scene exist before its graph and generated root are looked up.
		yield return null;

		PathFindingManager.Get ().LoadLevelGraph (levelName);

		Debug.Log ("Search for "+levelName+"Generated");
		GameObject levelGenerated = GameObject.Find (levelName + "Generated");
		if (levelGenerated != null) 
		{
			int nbChildren = levelGenerated.transform.childCount;
			// Only direct children are switched on; deeper objects keep their own active state.
			for (int i = 0; i < nbChildren; i++) {
				levelGenerated.transform.GetChild (i).gameObject.SetActive(true);
			}
		}

		string sublevel = GetSubLevelName(levelName);

		if (sublevel != null) 
		{
			Debug.Log("Loading sub level "+sublevel);
			Application.LoadLevelAdditive(sublevel);
		}

		yield return null;
		// The extra frame lets the additive sub-level finish loading, so its spawns can be found
		// here.
		InstantiateMandatoryObjects ();
		yield return null;

		if( callback != null ) 
		{
			// Callbacks such as the save data's post-load update run once the hero and scene
			// objects exist.
			callback();
		}

		if (MasterManager.Get ().backgroundZoneLoad)
		{
			Application.LoadLevelAdditive ("loadingZones");
			yield return null;
		}

		if (sublevel != null) 
		{
			InitSequences (sublevel);
		}
		
		yield return null;
		fadeScript.FadeIn ();
		GameManager.SetGameGameState ();
	}
}
