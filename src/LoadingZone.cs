/*
 * Streams a level in and out around this zone by the player's distance, measured in multiples of
 * the zone's x scale. Update finds the level's root objects by name each frame, starts an additive
 * async load when the player comes close, and destroys the level's objects when the player moves
 * away. Closer in, it switches on the children of the level's Generated object a batch per frame,
 * and switches them off again when the player leaves. The sublevel named by StoryManager is loaded
 * after its parent and unloaded with it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadingZone : MonoBehaviour {
	public string levelName;
	bool isLoaded;
	/// <summary>
	/// Fractions of localScale.x: with scale 100, loading starts under 50, unloading over 55,
	/// activation under 15 and deactivation over 20; the gaps keep a player standing near one
	/// threshold from toggling every frame.
	/// </summary>
	static float activationFactor = 0.15f;
	static float desactivationFactor = 0.2f;
	static float loadingFactor = 0.5f;
	static float unloadingFactor = 0.55f;
	GameObject levelGenerated, level;
	bool startProgressiveActivation = false;
	Transform[] generatedObjects;
	int currentIndex;
	int nbChildren;
	float timeActiveStart;
	// Use this for initialization
	void Start () {
		// This is a global Application setting, so it affects every background load, not only this
		// zone's.
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		Debug.Log("Start "+Utils.GetFullName(gameObject));
	}
	public static bool IsInActivationZone(Vector3 pos, GameObject zone)
	{
		if( (pos-zone.transform.position).magnitude < activationFactor*zone.transform.localScale.x ) {
			return true;
		}
		return false;
	}
	void UnloadLevel(string levelName)
	{
		GameObject level = GameObject.Find(levelName);
		if(level!=null) 
			Destroy(level);
		level = GameObject.Find(levelName+"Generated");
		if(level!=null) 
			Destroy(level);
		level = GameObject.Find(levelName+"Colliders");
		if(level!=null) 
			Destroy(level);
		level = GameObject.Find(levelName+"Dynamic");
		if(level!=null) 
			Destroy(level);
		level = GameObject.Find(levelName+"Tmp");
		if(level!=null) 
			Destroy(level);
		// Recursion follows the chain of sublevels until GetSubLevelName returns null.
		string sublevel = StoryManager.Get().GetSubLevelName(levelName);
		if(sublevel != null)
		{
			UnloadLevel(sublevel);
		}
	}
	void LoadLevelAdditive(string levelToLoad)
	{
		StartCoroutine(LoadLevelCoroutine(levelToLoad));
	}
	IEnumerator LoadLevelCoroutine(string levelToLoad)
	{
		Debug.Log("LoadLevelCoroutine "+levelToLoad);
		AsyncOperation op = Application.LoadLevelAdditiveAsync(levelToLoad);
		// Yielding the AsyncOperation resumes only after the level has loaded, so the sublevel is
		// requested after its parent; only the direct sublevel is loaded here.
		yield return op;
		string sublevel = StoryManager.Get().GetSubLevelName(levelToLoad);
		if(sublevel != null)
		{
			LoadSubLevelAdditive(sublevel);
		}
	}
	void LoadSubLevelAdditive(string levelToLoad)
	{
		StartCoroutine(LoadSubLevelCoroutine(levelToLoad));
	}
	IEnumerator LoadSubLevelCoroutine(string levelToLoad)
	{
		Debug.Log("LoadLevelCoroutine "+levelToLoad);
		AsyncOperation op = Application.LoadLevelAdditiveAsync(levelToLoad);
		yield return op;
	}
	// Update is called once per frame
	void Update () {
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if(player == null) return;
		float distance = Vector3.Distance(player.transform.position, transform.position);
		float scale = transform.localScale.x;
		if(distance > scale) return;
		level = GameObject.Find(levelName);
		levelGenerated = GameObject.Find(levelName+"Generated");
		// level stays null until the async load finishes, so isLoaded is what stops a new load
		// request on each frame in between.
		if( distance < loadingFactor *scale && level==null && !isLoaded) {
			Debug.Log("Load "+levelName);
			if(Debug.isDebugBuild)
				NotificationManager.Get().AddNotif("Load "+levelName);
			LoadLevelAdditive(levelName);
			isLoaded = true;
		}
		else if( distance > unloadingFactor *scale && level!=null ) {
			Debug.Log("Unload "+levelName);
			if(Debug.isDebugBuild)
				NotificationManager.Get().AddNotif("Unload "+levelName);
			UnloadLevel(levelName);
			isLoaded = false;
		}
		else if( distance < activationFactor*scale && !startProgressiveActivation && level!=null && levelGenerated!=null) {
			if(Debug.isDebugBuild)
				NotificationManager.Get().AddNotif("Active "+levelName+" - "+levelGenerated.transform.childCount);
			startProgressiveActivation= true;
			PathFindingManager.Get().LoadLevelGraph(levelName);
			timeActiveStart = Time.time;
			currentIndex = 0;
			Debug.Log("Active "+levelName+" - "+levelGenerated.transform.childCount);
		}
		else if( distance > desactivationFactor*scale && startProgressiveActivation && level!=null && currentIndex>=nbChildren) {
			startProgressiveActivation= false;
			if(Debug.isDebugBuild)
				NotificationManager.Get().AddNotif("Deactive "+levelName+" - "+levelGenerated.transform.childCount);
			Debug.Log("Deactive "+levelName+" - "+levelGenerated.transform.childCount);
			nbChildren = levelGenerated.transform.childCount;
			for(int i=0; i<nbChildren; i++) {
				GameObject child = levelGenerated.transform.GetChild(i).gameObject;
				if(child.tag != "Cloth")
					child.SetActive(false);
				else
					child.GetComponent<InteractiveCloth>().enabled = false;
			}
		}
		
		if(levelGenerated != null)
		{
			nbChildren = levelGenerated.transform.childCount;
			if(startProgressiveActivation &&  currentIndex < nbChildren) {
				// At most 20 children are switched on per frame. Already active non-Cloth children
				// are skipped without counting toward the 20, while Cloth children are always
				// revisited so their cloth is re-enabled, and a Guard child ends the frame's
				// batch.
				for(int i = 0; i<20 && currentIndex < nbChildren; i++) {
					while(currentIndex < nbChildren && (levelGenerated.transform.GetChild(currentIndex).gameObject.activeSelf && levelGenerated.transform.GetChild(currentIndex).tag !="Cloth")) {
						currentIndex++;
					}
					if(currentIndex < nbChildren) {
						levelGenerated.transform.GetChild(currentIndex).gameObject.SetActive(true);
						if(levelGenerated.transform.GetChild(currentIndex).tag =="Cloth") {
							levelGenerated.transform.GetChild(currentIndex).GetComponent<InteractiveCloth>().enabled=true;
						}
						if(levelGenerated.transform.GetChild(currentIndex).tag =="Guard") {
							i = 20;
						}
					}
					currentIndex++;
				}
				if(currentIndex >= nbChildren && Debug.isDebugBuild)
					NotificationManager.Get().AddNotif("Active done in "+(Time.time - timeActiveStart));
			}
		}
	}
}
