/*
 * Holds the game's global mode in static fields and applies it to time scale, cursor locking and
 * cloth simulation through MasterManager. Entering Menu saves a context of cursor lock, cursor
 * visibility and time scale and pauses; returning to Game restores it; Loading first resets it to
 * defaults. In-game states set the time scale directly, pausing for the weapon and link menus and
 * optionally for dialogs. OnGUI reapplies the cursor mode on every GUI event.
 */
using UnityEngine;

public class GameManager : MonoBehaviour {
	static bool lockCursor = true;
	static bool showCursor;
	static float timeScale = 1f;
	
	public enum GameState	{
		Game,
		Menu,
		Loading
	};
	public enum InGameState {
		Play,
		Dialog,
		Cutscene,
		WeaponMenu,
		LinkMenu
	};
	static GameState gameState;
	static InGameState inGameState;
	static void InitContext()
	{
		NoCursor();
		Time.timeScale = timeScale = 1f;
		Debug.Log("init lock "+lockCursor+" show "+showCursor+" time "+timeScale);
	}
	static void SaveContext()
	{
		lockCursor = Screen.lockCursor;
		showCursor = Screen.showCursor;
		timeScale = Time.timeScale;
		Debug.Log("save lock "+lockCursor+" show "+showCursor+" time "+timeScale);
	}
	static void LoadContext()
	{
		Screen.lockCursor = lockCursor;
		Screen.showCursor = showCursor;
		Time.timeScale = timeScale;
		// Cloth simulation stays off when the restored scale is effectively zero, so restoring a
		// paused context keeps cloth paused as well.
		if(Time.timeScale > 2e-05f)
			MasterManager.Get().EnableClothes();
		else
			MasterManager.Get().DisableClothes();
		Debug.Log("load lock "+lockCursor+" show "+showCursor+" time "+timeScale);
	}
	
	
	public static void SetDialogInGameState(bool pause) {
		Debug.Log("set dialog inGameState");
		inGameState = InGameState.Dialog;
		if(pause) {
			MasterManager.Get().DisableClothes();
			Debug.Log("TimeScale 0!");
			Time.timeScale = 0f;
		}
		else {
			Time.timeScale = 1f;
			MasterManager.Get().EnableClothes();
		}
	}
	public static void SetDialogInGameState() {
		SetDialogInGameState(false);
	}
	public static void SetPlayInGameState() {
		Debug.Log("set play inGameState");
		inGameState = InGameState.Play;
		Time.timeScale = 1f;
		MasterManager.Get().EnableClothes();
	}
	public static void SetCutSceneInGameState() {
		Debug.Log("set cutscene inGameState");
		inGameState = InGameState.Cutscene;
		Time.timeScale = 1f;
		MasterManager.Get().EnableClothes();
	}
	public static void SetWeaponMenuInGameState() {
		Debug.Log("set weaponMenu inGameState");
		inGameState = InGameState.WeaponMenu;
		Debug.Log("TimeScale 0!");
		Time.timeScale = 0f;
		MasterManager.Get().DisableClothes();
	}
	public static void SetLinkMenuInGameState() {
		Debug.Log("set linkMenu inGameState");
		Debug.Log("TimeScale 0!");
		inGameState = InGameState.LinkMenu;
		Time.timeScale = 0f;
		MasterManager.Get().DisableClothes();
	}
	public static InGameState GetInGameState() {
		return inGameState;
	}
	public static GameState GetGameState() {
		return gameState;
	}
	
	
	public static void SetMenuGameState() {
		Debug.Log("set menu state");
		gameState = GameState.Menu;
		// Saving before changing the time scale lets SetGameGameState bring back the speed that
		// was in effect when the menu opened.
		SaveContext();
		if(Application.loadedLevelName == "titleMenu") {
			Time.timeScale = 1f;
			MasterManager.Get().EnableClothes();
		}
		else {
			Time.timeScale = 0f;
			Debug.Log("TimeScale 0!");
			MasterManager.Get().DisableClothes();
		}
	}
	
	public static void SetGameGameState() {
		Debug.Log("set game state");
		gameState = GameState.Game;
		LoadContext();
	}

	public static void SetLoadingGameState() {
		Debug.Log("set loading state");
		gameState = GameState.Loading;
		// Resetting and then saving means the next SetGameGameState restores a locked cursor and a
		// time scale of 1 rather than the state from before loading.
		InitContext();
		SaveContext();
	}
	
	public static GameManager Get()
	{
		GameObject go = GameObject.FindGameObjectWithTag("GameManager");
		if(go == null) {
			go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Utils/Managers/gameManager"));
		}
		return go.GetComponent<GameManager>();
	}
	// Use this for initialization
	void Awake () {
		// Statics outlive scene loads, so each new instance's Awake resets both states and
		// snapshots the current cursor and time scale.
		gameState = GameState.Game;
		inGameState = InGameState.Play;
		SaveContext();
	}
	public static float timeSincePlay;
	// Update is called once per frame
	void Update () {
		if(gameState == GameState.Game && inGameState == InGameState.Play) {
			// Counts seconds of uninterrupted play, and any other state sets it back to 0.
			timeSincePlay += Time.deltaTime;
		}
		else {
			timeSincePlay = 0f;
		}
	}
	
	
	public static void Cursor()
	{
		Screen.lockCursor= false;
		Screen.showCursor = false;
	}
	public static void NoCursor()
	{
		Screen.lockCursor = true;
		Screen.showCursor = false;
	}
	void OnGUI()
	{
		if(gameState ==  GameState.Menu) {
			NoCursor();
		}
		else if(gameState ==  GameState.Loading) {
			NoCursor();
		}
		else if(inGameState == InGameState.WeaponMenu || inGameState == InGameState.LinkMenu) {
			Cursor();
		}
		else 
		{
			NoCursor();
		}
	}
}
