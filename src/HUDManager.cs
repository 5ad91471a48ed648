/*
 * Draws the in-game HUD with Unity's immediate-mode GUI: life pips, a climb-force bar, primary and
 * secondary item slots, a money counter that counts toward the saved amount, and context action
 * prompts. Update reads input each frame into fields (click, padId, horizontal) that OnGUI later
 * uses for the radial weapon wheel and the three-tab menu of missions, inventory and map. Most
 * positions are fractions of screen width, turned into pixels by the draw helpers. The map tab
 * draws a MapCamera render texture and projects the player, NPCs, map points and save points onto
 * it. Choices made in these menus are written straight into SaveData.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUDManager : MonoBehaviour {
	public GUISkin skin;
	private MainCharacterControl playerScript;
		
	public Texture2D linkBackground;
	public Texture2D lifeTex;
	public Texture2D forceTex;
	public Texture2D backgroundTex;
	public Texture2D barBackgroundTex;
	public Texture2D selectedBackgroundTex;
	public Texture2D avatarCircle;
	public Texture2D moneyCircle;
	public Texture2D primaryCircle;
	public Texture2D secondaryCircle;
	public Texture2D avatarIcon;
	public Texture2D moneyIcon;
	public Texture2D swordIcon;
	public Texture2D stoneIcon;
	public Texture2D arrowIcon;
	public Texture2D boIcon;
	public Texture2D actionIcon;
	public Texture2D grapleIcon;
	public Texture2D bombIcon;
	public Texture2D regenFruitIcon;
	public Texture2D appleIcon;
	public Texture2D fluteIcon;
	public Texture2D validIcon;
	
	public Texture2D mapAvatarIcon;
	public Texture2D mapGuardIcon;
	public Texture2D mapNPCIcon;
	public Texture2D mapAnimalIcon;
	public Texture2D mapPointIcon;
	public Texture2D mapActionIcon;
	
	public GameObject clickSound;
	
	public Texture2D lmbIcon;
	public Texture2D rmbIcon;
	public Texture2D keysIcon;
	public Texture2D shiftIcon;
	public Texture2D spaceIcon;
	
	public Texture2D wheelBackground;
	/// <summary>
	/// padId is the index of the gamepad-highlighted control, stepped by the horizontal stick in
	/// Update and wrapped into 0..padIdMax-1; padIdMax starts at 5, but OnGUI sets it to 3 when the
	/// link menu is drawn and nothing here sets it back.
	/// </summary>
	int padId = 0;
	int padIdMax = 5;
		
	/// <summary>
	/// horizontal keeps the previous frame's raw axis value so Update can detect when the stick
	/// crosses the 0.5 threshold.
	/// </summary>
	float vertical = 0.0f;
	float verticalWheel = 0.0f;
	float horizontal = 0.0f;
	/// <summary>
	/// click is true only in the frame Fire1 goes down, and it is also forced true by stick steps
	/// while the link menu is open.
	/// </summary>
	bool click = false;
	bool backClick = false;
	
	GameObject player;
	/// <summary>
	/// Screen size in pixels, refreshed at the start of each OnGUI; the helpers multiply by w
	/// alone, so x and y fractions are both in units of screen width.
	/// </summary>
	float w, h;
	/// <summary>
	/// Shown money value that moves 0.5 per frame toward SaveData.hero.money rather than jumping to
	/// it.
	/// </summary>
	float currentMoneyDisplay;
	
	/// <summary>
	/// Index of the chosen weapon-wheel slot, 0..7, or -1 while nothing has been chosen.
	/// </summary>
	int weaponSelection = -1;
	
	Localization globalLocalization;
	
	/// <summary>
	/// Also switches the link menu to tab 0, the missions list, so the next OnGUI shows this
	/// mission's details.
	/// </summary>
	public void SetCurrentMission(int m){
		SaveData.menu.linkCurrentMission = m;
		SaveData.menu.linkCurrentMenu = 0;
	}
	
	
	
	// Use this for initialization
	void Start () {
		// Start also runs from OnGUI while no player exists, so it must tolerate repeated calls;
		// each call re-reads the player, the money display and the localization.
		playerScript = null;
		player  = GameObject.FindGameObjectWithTag("Player");
		if(player){
			playerScript = player.GetComponent<MainCharacterControl>();
		}	
		
		// Starting at the saved amount means the counter does not count up from zero when the
		// scene loads.
		currentMoneyDisplay = SaveData.hero.money;
		
		globalLocalization = MasterManager.Get().globalLocalization;
	}
	
	/// <summary>
	/// Looks the HUD up by tag and creates it from the Resources prefab if none exists; each call
	/// repeats the tag search, including the per-frame call in OnGUI.
	/// </summary>
	public static HUDManager Get(){
		GameObject o = GameObject.FindGameObjectWithTag("HUDManager");
		if(o == null){
			o = (GameObject) Instantiate(Resources.Load("Prefabs/Utils/Managers/hudManager"));
		}
		return o.GetComponent<HUDManager>();
	}
	
	/// <summary>
	/// All four values are fractions of screen width; on a 1920x1080 screen, (0.01, 0.01, 0.2,
	/// 0.06) becomes a 384x115.2 rect at (19.2, 19.2).
	/// </summary>
	void DrawTexture(float x, float y, float w_,float h_, Texture2D tex){
		GUI.DrawTexture(new Rect(x*w, y*w, w_*w, h_*w), tex);
	}
	
	/// <summary>
	/// Draws a square of side 2r centred on (x, y), with every value a fraction of screen width.
	/// </summary>
	void DrawTextureCenter(float x, float y, float r, Texture2D tex){
		GUI.DrawTexture(new Rect((x-r)*w, (y-r)*w, r*2*w, r*2*w), tex);
	}
	
	/// <summary>
	/// Pixel version of DrawTextureCenter, used for the money panel, whose y position is measured
	/// up from the bottom edge h.
	/// </summary>
	void DrawTextureCenterAbsolute(float x, float y, float r, Texture2D tex){
		GUI.DrawTexture(new Rect((x-r), (y-r), r*2, r*2), tex);
	}
	
	/// <summary>
	/// icon packs the centre x, y and radius z as width fractions, while text is in pixels; Arrow,
	/// Bomb and RegenFruit also print their ammo, and an item not matched below draws nothing.
	/// </summary>
	void DrawItem(ItemName item, Vector3 icon, Rect text){
		if(item == ItemName.Bo){
			DrawTextureCenter(icon.x, icon.y, icon.z, boIcon);
		}
		if(item == ItemName.Arrow){
			DrawTextureCenter(icon.x, icon.y, icon.z, arrowIcon);
			// SaveData.hero.items is indexed by the item enum's integer value.
			GUI.Label(text, ""+SaveData.hero.items[(int)ItemName.Arrow].ammo);
		}
		if(item == ItemName.Stones){
			DrawTextureCenter(icon.x, icon.y, icon.z, stoneIcon);
		}
		if(item == ItemName.Grapple){
			DrawTextureCenter(icon.x, icon.y, icon.z, grapleIcon);
		}
		if(item == ItemName.Bomb){
			DrawTextureCenter(icon.x, icon.y, icon.z, bombIcon);
			GUI.Label(text, ""+SaveData.hero.items[(int)ItemName.Bomb].ammo);
		}
		if(item == ItemName.RegenFruit){
			DrawTextureCenter(icon.x, icon.y, icon.z, regenFruitIcon);
			GUI.Label(text, ""+SaveData.hero.items[(int)ItemName.RegenFruit].ammo);
		}
		if(item == ItemName.Flute){
			DrawTextureCenter(icon.x, icon.y, icon.z, fluteIcon);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// The comparison uses the truncated value, so the display stops once its integer part
		// matches; going from 20 down to 15 it steps 19.5, 19, ... 15.5, where (int)15.5 equals 15
		// and the text shows 15.
		if((int)currentMoneyDisplay < SaveData.hero.money){
			currentMoneyDisplay += 0.5f;
		}
		else if((int)currentMoneyDisplay > SaveData.hero.money){
			currentMoneyDisplay -= 0.5f;
		}
		
		
		// GetButtonDown is true only in the frame of the press, so each press yields one click.
		click = Input.GetButtonDown("Fire1");
		backClick = Input.GetButtonDown("Fire2");
		// Because horizontal still holds last frame's value, padId steps once per push past 0.5
		// rather than every frame the stick is held; in the link menu the step also counts as a
		// click, so moving the highlight selects the tab at once.
		if(Input.GetAxisRaw("Horizontal") > 0.5f && horizontal <= 0.5f){
			padId++;
			if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu){
				click = true;
			}
		}
		if(Input.GetAxisRaw("Horizontal") < -0.5f && horizontal >= -0.5f){
			padId--;
			if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu){
				click = true;
			}
		}
		// Wraps in both directions; with padIdMax 3, padId -1 becomes 2 and padId 3 becomes 0.
		if(padId < 0){
			padId = padIdMax - 1;
		}
		padId %= padIdMax;
		
		// Stored after the checks above so that next frame compares against this frame's values.
		vertical = Input.GetAxisRaw("Vertical");
		verticalWheel = Input.GetAxisRaw("Mouse ScrollWheel");
		horizontal = Input.GetAxisRaw("Horizontal");
	}
	
	/// <summary>
	/// Starts from the "use" line and swaps in a more specific line for the matched action; Swim
	/// maps to "leaveTurtle".
	/// </summary>
	string GetPlayerActionName(Action playerAction){
		    string actionName = globalLocalization.GetLine("use");
			if(playerAction == Action.OpenChest || playerAction == Action.OpenDoor){
				actionName = globalLocalization.GetLine("open");
			}
			if(playerAction == Action.OpenSwitch){
				actionName = globalLocalization.GetLine("activate");
			}
			if(playerAction == Action.Save){
				actionName = globalLocalization.GetLine("save");
			}
			if(playerAction == Action.Speak){
				actionName = globalLocalization.GetLine("speak");
			}
			if(playerAction == Action.Look){
				actionName = globalLocalization.GetLine("look");
			}
			if(playerAction == Action.Turtle){
				actionName = globalLocalization.GetLine("callTurtle");
			}
			if(playerAction == Action.Swim){
				actionName = globalLocalization.GetLine("leaveTurtle");
			}
			return actionName;
	}
	
	void OnGUI() {
		// Retries the lookup every GUI pass until a player exists, so a HUD created before the
		// player still attaches to it.
		if(!player){
			Start();
		}
		if(!player){
			return;
		}
		
		
		if(GameManager.GetGameState() == GameManager.GameState.Menu){
			return;
		}
		
		w = Screen.width;
        h = Screen.height;
		GUI.skin = skin;
		GUI.depth = 10;
		// Font sizes scale with screen height: every size below is a base value times fontFactor
		// times Screen.height.
		float fontSize_ = MasterManager.fontFactor*Screen.height;
		skin.label.fontSize = (int) (32*fontSize_);
		float life = playerScript.GetLife();
		float lifeMax = playerScript.GetLifeMax();
		Action playerAction = playerScript.action;
		GameObject playerActionObject = playerScript.actionObject;
	
		float force = playerScript.GetClimbForce();
		float forceMax = playerScript.GetClimbForceMax();
		
		
		
		// The top-left status panel, item slots and money panel are all hidden during cutscenes.
		if(GameManager.GetInGameState() != GameManager.InGameState.Cutscene){
			DrawTexture(0.01f, 0.01f, 0.2f, 0.06f, backgroundTex);
			DrawTextureCenter(0.04f, 0.04f, 0.025f, avatarCircle);
			DrawTextureCenter(0.04f, 0.04f, 0.025f, avatarIcon);
			// Draws one pip per whole point of lifeMax, at most five, and dims pips from index
			// (int)life on; with life 2.5 and lifeMax 4, pips 0 and 1 are white and pips 2 and 3
			// are dimmed.
			for(int i = 0; i < (int)lifeMax && i < 5; i++){
				if(i >= (int)life){
					GUI.color = new Color(0, 0, 0, 0.5f);
				}
				else{
					GUI.color = Color.white;
				}
				DrawTexture(0.07f+i*0.025f, 0.02f, 0.02f, 0.02f, lifeTex);
			}
			GUI.color = Color.white;
			DrawTexture(0.07f, 0.045f, 0.08f, 0.01f, barBackgroundTex);
			// The bar's full width is 0.08 of screen width, so half force draws 0.04.
			DrawTexture(0.07f, 0.045f, 0.08f*force/forceMax, 0.01f, forceTex);
			
			DrawTexture(0.85f, 0.01f, 0.14f, 0.06f, backgroundTex);
			DrawTextureCenter(0.9f, 0.039f, 0.025f, primaryCircle);
			DrawTextureCenter(0.865f, 0.05f, 0.015f, lmbIcon);
			
			skin.label.alignment = TextAnchor.MiddleRight;
			skin.label.fontSize = (int)(28*fontSize_);
			// When an action is available its name is shown left of the primary slot and the
			// action icon fills the slot; otherwise the primary item appears only while the player
			// runs or slashes.
			if(playerAction != Action.None){
				Utils.OutlinedLabel(new Rect(0, 0.002f*w, 0.875f*w, 0.05f*w),GetPlayerActionName(playerAction));
				DrawTextureCenter(0.9f, 0.039f, 0.025f, actionIcon);
			}
			else{
				if(playerScript.GetState() == MainCharacterControl.State.Run || playerScript.GetState() == MainCharacterControl.State.Slash){
					DrawItem(SaveData.controls.primary, new Vector3(0.9f, 0.039f, 0.025f), new Rect(0.85f*w, 0.015f*w, 0.037f*w, 0.03f*w));
				}
			}
			
			
			DrawTextureCenter(0.937f, 0.046f, 0.025f, secondaryCircle);
			DrawTextureCenter(0.967f, 0.036f, 0.012f, rmbIcon);
			skin.label.alignment = TextAnchor.UpperLeft;
			skin.label.fontSize = (int)(24*fontSize_);
			DrawItem(SaveData.controls.secondary, new Vector3(0.937f, 0.046f, 0.021877501f), new Rect(0.953f*w, 0.047f*w, 0.1f*w, 0.03f*w));
			
			// The money panel sits 0.07 screen widths above the bottom edge, so its rects are
			// built in pixels from h.
			GUI.DrawTexture(new Rect(0.01f*w,
				(h-0.07f*w),
				0.12f*w,
				0.06f*w),backgroundTex);
				
			DrawTextureCenterAbsolute(0.04f*w, 
				(h-0.04f*w),
				0.025f*w,
				moneyCircle);
				
			DrawTextureCenterAbsolute(0.04f*w, 
				(h-0.04f*w), 
				0.025f*w,
				moneyIcon);
				
			skin.label.alignment = TextAnchor.MiddleLeft;
			skin.label.fontSize = (int)(32*fontSize_);
			GUI.Label(new Rect((0.06f*w),
				(h-0.05f*w),
				0.1f*w,
				(0.02f*w)),""+(int)currentMoneyDisplay);
				
			skin.label.alignment = TextAnchor.UpperLeft;
			
			// Development builds show the total played time in a panel above the money counter.
			if(Debug.isDebugBuild){
				GUI.DrawTexture(new Rect(0.01f*w,
				(h-0.14f*w),
				0.12f*w,
				0.06f*w),backgroundTex);
				skin.label.fontSize = (int)(32*fontSize_);
				GUI.Label(new Rect((0.02f*w),
				(h-0.12f*w),
				0.1f*w,
				(0.02f*w)),Utils.FormatSeconds(SaveData.playedTime));
			}
			
			
		}
			
			
		// The floating prompt appears only during normal play; its width is estimated from the
		// character count, 0.04*h per character.
		if(playerAction != Action.None && GameManager.GetGameState() == GameManager.GameState.Game && GameManager.GetInGameState() == GameManager.InGameState.Play){
			skin.label.fontSize = (int)(24*fontSize_);
			string actionName = GetPlayerActionName(playerAction);
			float actionWidth = actionName.Length * 0.04f * h;
			float actionHeight = 0.05f * h;
			
			// Default spot in screen coordinates, which count y up; after the h - y flip below, on
			// 1920x1080 it lands at rect y 1080 - 73.2 - 27 = 979.8, near the bottom centre.
			Vector3 actionPlace = new Vector3(w/2, 0.01f*w + actionHeight);
			if(playerActionObject != null){
				// Places the prompt one unit above the target object, projected by the main
				// camera.
				actionPlace = Camera.main.WorldToScreenPoint(playerActionObject.transform.position + Vector3.up);
			}
			
			Utils.OutlinedButton(new Rect(actionPlace.x - actionWidth*0.5f, h - actionPlace.y - actionHeight*0.5f, actionWidth, actionHeight), actionName);
			// The mouse-button icon is a square drawn at the prompt's left edge.
			GUI.DrawTexture(new Rect(actionPlace.x - actionWidth*0.5f, h - actionPlace.y - actionHeight*0.5f, actionHeight, actionHeight), Get().lmbIcon);
		}
		
		if(GameManager.GetInGameState() == GameManager.InGameState.WeaponMenu){
			// Eight wheel slots, the last two empty; slot i sits at i*45 degrees clockwise from
			// the top.
			Texture2D[] icons = new Texture2D[]{stoneIcon,arrowIcon,grapleIcon,bombIcon,regenFruitIcon,fluteIcon, null, null};
			ItemName[] items = new ItemName[]{ItemName.Stones, ItemName.Arrow, ItemName.Grapple, ItemName.Bomb, 
				ItemName.RegenFruit, ItemName.Flute, ItemName.None, ItemName.None};
			float[] dX = new float[8];
			float[] dY = new float[8];
			
			
			float r = w*0.15f;
			float r2 = w*0.2f;
			float iconSize = w*0.1f;
			float posX_ = w/2;
			float posY_ = h/2;
			
			skin.label.fontSize = (int)(32*fontSize_);
			
			
			
			GUI.color = new Color(0.5f,0.3529412f,0.0f, 0.5f);
			GUI.color = Color.white;
			
			NotificationManager.Get().DisplayWeaponSelectionHelp();
			
			// Input.mousePosition counts y up from the bottom, so this offset is positive when the
			// cursor is above screen centre; the mouse takes priority once it is over 25 pixels
			// from centre, otherwise the stick is used.
			Vector2 wheelVector = new Vector2(Input.mousePosition.x - w/2, Input.mousePosition.y - h/2);
			Vector2 axis = Input.GetAxis("Horizontal") * Vector2.right + Input.GetAxis("Vertical") * Vector2.up;
			if(wheelVector.magnitude > 25){
				float angle = Mathf.Atan2(wheelVector.y, wheelVector.x);
				// atan2 measures counter-clockwise from the right; negating it and adding pi/2
				// turns it into clockwise from the top, matching the slot layout.
				angle = -angle + Mathf.PI/2;
				if(angle < 0){
					angle += 2*Mathf.PI;
				}
				// Divides by pi/4 and rounds to the nearest slot, with % 8 folding 8 back to 0; a
				// cursor straight right gives pi/2, so slot 2, and one down-left gives 5pi/4, so
				// slot 5.
				int selection = Mathf.RoundToInt(angle / Mathf.PI*4) % 8;
				
				// Only enabled items can be chosen, and pointing at a disabled or empty slot keeps
				// the previous choice; the click sound plays only when the choice changes.
				if(selection != weaponSelection && SaveData.hero.items[(int)items[selection]].enabled){
					Utils.Instantiate(clickSound);
					weaponSelection = selection;
				}
			}
			else if(axis.sqrMagnitude > 0.5f){
				
				// Same conversion as the mouse branch, using the smoothed stick axes, whose y also
				// points up.
				float angle = Mathf.Atan2(Input.GetAxis("Vertical"), Input.GetAxis("Horizontal"));
				angle = -angle + Mathf.PI/2;
				if(angle < 0){
					angle += 2*Mathf.PI;
				}
				int selection = Mathf.RoundToInt(angle / Mathf.PI*4) % 8;
				
				if(selection != weaponSelection && SaveData.hero.items[(int)items[selection]].enabled){
					Utils.Instantiate(clickSound);
					weaponSelection = selection;
				}
			}
			
			
			skin.label.fontSize = (int)(48*fontSize_);
			skin.label.alignment = TextAnchor.MiddleCenter;
			for(int i = 0; i < 8; i++){
				// dY is negated because GUI y grows downward, which keeps slot 0 above the wheel's
				// centre.
				dX[i] = Mathf.Sin(i*2*Mathf.PI/8);
				dY[i] = -Mathf.Cos(i*2*Mathf.PI/8);
				GUIStyle style = GUI.skin.GetStyle("PadFunkyButton");
				float button_size = iconSize*0.8f;
				// The button results are ignored; selection comes only from the angle logic above,
				// and these draw the ring background.
				GUI.Button(new Rect((posX_ - iconSize*1.2f/2+r*dX[i]),(posY_ - iconSize*1.2f/2+r*dY[i]),iconSize*1.2f,iconSize*1.2f), "", style);
				// The chosen slot gets the hover style, a full-size icon and a larger ammo font;
				// the rest are drawn grey.
				if(weaponSelection == i){
					style = GUI.skin.GetStyle("PadFunkyHoverButton");
					button_size = iconSize*1f;
					skin.label.fontSize = (int)(60*fontSize_);
					GUI.color = Color.white;
				}
				else{
					GUI.color = Color.grey;
				}
				if(icons[i] != null && SaveData.hero.items[(int)items[i]].enabled){
					GUI.Button(new Rect((posX_ - button_size/2+r*dX[i]),(posY_ - button_size/2+r*dY[i]),button_size,button_size), icons[i], style);
					// Ammo is drawn further out, at radius r2, and only when it is above zero.
					if(SaveData.hero.items[(int)items[i]].ammo > 0){
						Utils.OutlinedLabel(new Rect((posX_ - button_size/2+r2*dX[i]),(posY_ - button_size/2+r2*dY[i]),button_size,button_size), ""+SaveData.hero.items[(int)items[i]].ammo);
					}
				}
				else{
					GUI.Button(new Rect((posX_ - button_size/2+r*dX[i]),(posY_ - button_size/2+r*dY[i]),button_size,button_size), "", style);
				}
				GUI.color = Color.white;
				skin.label.fontSize = (int)(48*fontSize_);
	        }
			skin.label.alignment = TextAnchor.UpperLeft;
			
			if(weaponSelection >= 0 && weaponSelection < 8 && SaveData.hero.items[(int)items[weaponSelection]].enabled){
				// Fire1 or Fire2 puts the choice in the secondary slot and Fire3 in the tertiary
				// slot; ActionNo receives the old item before the slot is replaced, then play
				// resumes.
				if(Input.GetButton("Fire2") || Input.GetButton("Fire1")){
					if(player.GetComponent<MainCharacterControl>()){
						player.GetComponent<MainCharacterControl>().ActionNo(SaveData.controls.secondary);
					}
					SaveData.controls.secondary = items[weaponSelection];
					GameManager.SetPlayInGameState();
				}
				else if(Input.GetButton("Fire3")){
					if(player.GetComponent<MainCharacterControl>()){
						player.GetComponent<MainCharacterControl>().ActionNo(SaveData.controls.tertiary);
					}
					SaveData.controls.tertiary = items[weaponSelection];
					GameManager.SetPlayInGameState();
				}
			}
		}
		
		if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu){
			
			skin.GetStyle("linkText").fontSize = (int)(32*fontSize_);
			skin.GetStyle("linkUnselected").fontSize = (int)(32*fontSize_);
			skin.GetStyle("linkSelected").fontSize = (int)(32*fontSize_);
			skin.GetStyle("PadButton").fontSize = (int)(32*fontSize_);
			skin.GetStyle("PadHoverButton").fontSize = (int)(36*fontSize_);
			skin.button.fontSize = (int)(32*fontSize_);
			
			GUI.DrawTexture(new Rect(0,0,w,h), linkBackground);
			GUI.DrawTexture(new Rect(0,0,w,h), linkBackground);
			GUI.DrawTexture(new Rect(0.01f*w,0.01f*w + 0.05f*h,0.98f*w,0.01f*w), selectedBackgroundTex);
			
			// Makes toggles, including the mission list below, draw with the button style.
			GUI.skin.toggle = GUI.skin.button;
			
			int previousMenu = SaveData.menu.linkCurrentMenu;
			padIdMax = 3;
			// Each tab gets its pad index 0..2 along with the current padId and click; the tab
			// whose PadToggle returns true becomes current.
			if(Utils.PadToggle(new Rect(0.01f*w, 0.01f*w, 0.2f*w, 0.05f*h), SaveData.menu.linkCurrentMenu == 0, globalLocalization.GetLine("linkMissions"),0,padId,click)){
				SaveData.menu.linkCurrentMenu = 0;
			}
			if(Utils.PadToggle(new Rect(0.22f*w, 0.01f*w, 0.2f*w, 0.05f*h), SaveData.menu.linkCurrentMenu == 1, globalLocalization.GetLine("linkInventory"),1,padId,click)){
				SaveData.menu.linkCurrentMenu = 1;
			}
			if(Utils.PadToggle(new Rect(0.43f*w, 0.01f*w, 0.2f*w, 0.05f*h), SaveData.menu.linkCurrentMenu == 2, globalLocalization.GetLine("linkMaps"),2,padId,click)){
				SaveData.menu.linkCurrentMenu = 2;
			}
			
			// Plays the click sound only in the frame the tab actually changes.
			if(SaveData.menu.linkCurrentMenu != previousMenu){
				Utils.Instantiate(clickSound);
			}
			if(SaveData.menu.linkCurrentMenu == 0){
				Mission[] missions = SaveData.hero.missions;
				
				GUI.DrawTexture(new Rect(0.36f*w,0.03f*w + 0.05f*h,0.01f*w,h - 0.04f*w - 0.05f*h), selectedBackgroundTex);
				
				// id_ counts every mission and indexes the array, while row_ counts only enabled
				// ones, so disabled missions leave no gap; with mission 1 disabled, mission 2 is
				// drawn on row 1.
				int id_ = 0;
				int row_ = 0;
				GUI.skin.button.alignment = TextAnchor.MiddleLeft;
				int previousMission = SaveData.menu.linkCurrentMission;
				foreach(Mission mission in missions){
					if(mission.enabled){
						bool missionSelected = GUI.Toggle(new Rect(0.01f*w, 0.03f*w + 0.05f*h + (row_)*(0.05f*h + 0.01f*w),
							0.35f*w, 0.05f*h), (id_ == SaveData.menu.linkCurrentMission), globalLocalization.GetLine(missions[id_].name));
						// Showing the current mission marks it read in the save data.
						if(id_ == SaveData.menu.linkCurrentMission){
							missions[id_].read = true;
						}
						if(missionSelected){
							SaveData.menu.linkCurrentMission = id_;
						}
						if(missions[id_].done){
							GUI.DrawTexture(new Rect(0.35f*w - 0.07f*h, 0.03f*w + 0.05f*h + (row_)*(0.05f*h + 0.01f*w), 0.05f*h, 0.05f*h), validIcon);
						}
						
						row_++;
					}
					id_++;
				}
				if(previousMission != SaveData.menu.linkCurrentMission){
					Utils.Instantiate(clickSound);
				}
				
				GUI.skin.button.alignment = TextAnchor.MiddleCenter;
				float xMissionDescription = 0.38f*w;
				float yMissionDescription = 0.03f*w + 0.05f*h;
				float widthMissionDescription = 0.61f*w;
				if(SaveData.menu.linkCurrentMission >= 0){
					// Details come from localization keys made of the mission name plus "Who",
					// "Where" or "What"; a negative index shows no details.
					string missionWhoLabel = globalLocalization.GetLine(missions[SaveData.menu.linkCurrentMission].name + "Who");
					string missionWhereLabel = globalLocalization.GetLine(missions[SaveData.menu.linkCurrentMission].name + "Where");
					string missionWhatLabel = globalLocalization.GetLine(missions[SaveData.menu.linkCurrentMission].name + "What");
					
					missionWhoLabel = globalLocalization.GetLine("from") + ": " + missionWhoLabel;
					missionWhereLabel = globalLocalization.GetLine("where") + ": " + missionWhereLabel;
					missionWhatLabel = globalLocalization.GetLine("desc") + ":\n\n" + missionWhatLabel;
					string missionReward = globalLocalization.GetLine("reward") + ": " + missions[SaveData.menu.linkCurrentMission].money;
					
					GUI.Label(new Rect(xMissionDescription, yMissionDescription, widthMissionDescription, 0.05f*h), missionWhoLabel, skin.GetStyle("linkText"));
					GUI.Label(new Rect(xMissionDescription, yMissionDescription + 0.1f*h, widthMissionDescription, 0.05f*h), missionWhereLabel, skin.GetStyle("linkText"));
					GUI.Label(new Rect(xMissionDescription, yMissionDescription + 0.2f*h, widthMissionDescription, 0.5f*h), missionWhatLabel, skin.GetStyle("linkText"));
					GUI.Label(new Rect(xMissionDescription, yMissionDescription + 0.75f*h, widthMissionDescription, 0.05f*h), missionReward, skin.GetStyle("linkText"));
				}
			}
			else if(SaveData.menu.linkCurrentMenu == 1){
				GUI.DrawTexture(new Rect(0.61f*w,0.03f*w + 0.05f*h,0.01f*w,h - 0.04f*w - 0.05f*h), selectedBackgroundTex);
				
				// Up to 25 inventory entries are laid out 5 per row in the order the Keys
				// collection yields them; each entry's image loads from Textures/Avatars/ plus its
				// key.
				List<string> keys_ = new List<string>(SaveData.inventory.Keys);
				for(int id_ = 0; id_ < 25; id_++){
					int x_ = id_ % 5;
					int y_ = id_ / 5;
					
					Rect r_ = new Rect(0.01f*w + x_*0.12f*w,0.03f*w + 0.05f*h + y_*(0.15f*h + 0.01f*w),0.11f*w,0.15f*h);
					if(id_ < keys_.Count){
						Texture2D t2d_ = (Texture2D) Resources.Load("Textures/Avatars/" + keys_[id_]);
						if(GUI.Button(r_, t2d_)){
							Utils.Instantiate(clickSound);
							SaveData.menu.linkCurrentInventory = id_;
						}
					}
				}
				// The saved index is checked against the current key count, since it can point
				// past the inventory's end.
				if(SaveData.menu.linkCurrentInventory >= 0 && SaveData.menu.linkCurrentInventory < keys_.Count){
					Texture2D selectedItemTexture = (Texture2D) Resources.Load("Textures/Avatars/" + keys_[SaveData.menu.linkCurrentInventory]);
					if(selectedItemTexture){
						GUI.DrawTexture(new Rect(0.63f*w,0.03f*w+0.05f*h,0.36f*w,h*0.4f), selectedItemTexture, ScaleMode.ScaleToFit);
					}
					
					
					string itemDesc = MasterManager.Get().globalLocalization.GetLine(keys_[SaveData.menu.linkCurrentInventory] + "InventoryName");
					itemDesc = itemDesc + "\n\n" + MasterManager.Get().globalLocalization.GetLine(keys_[SaveData.menu.linkCurrentInventory] + "InventoryDesc");
					// The alignment is changed only for this label and set back to MiddleLeft
					// afterward.
					GUI.skin.GetStyle("linkText").alignment = TextAnchor.UpperLeft;
					GUI.Label(new Rect(0.63f*w,0.04f*w+0.45f*h,0.36f*w,h - (0.05f*w+0.45f*h)), itemDesc, GUI.skin.GetStyle("linkText"));
					GUI.skin.GetStyle("linkText").alignment = TextAnchor.MiddleLeft;
				}
			}
			else if(SaveData.menu.linkCurrentMenu == 2){
				Camera camera_ = GetComponent<MapCamera>().GetCamera();
				// The map area starts at x = 0.99w - 0.98w = 0.01w and fills the space below the
				// tab bar; the camera aspect is set to its width over height.
				Rect r_ = new Rect(0.99f*w - 0.98f*w,0.03f*w + 0.05f*h,0.98f*w,h - 0.04f*w - 0.05f*h);
				camera_.aspect = 0.98f*w/(h - 0.04f*w - 0.05f*h);
				// GUI rects count y down, so the mouse y is flipped before the hit test; panning
				// happens only while Fire1 is held inside the map.
				if(r_.Contains(new Vector2(Input.mousePosition.x, h - Input.mousePosition.y)) && Input.GetButton("Fire1")){
					Vector3 moveCam = new Vector3(Input.GetAxis("Mouse X"),0,Input.GetAxis("Mouse Y"));
					
					// Mouse movement is scaled by orthographic size over the rect's height, so
					// panning speed follows zoom, and subtracting it moves the map with the
					// cursor.
					moveCam = moveCam/r_.height * camera_.orthographicSize * 2 * 10;
					camera_.transform.position -= moveCam;
				}
				DisplayMap(r_.x, r_.y, r_.width, r_.height);
			}
		}
    }
	
	/// <summary>
	/// Here w and h are the map rect's size, hiding the screen-size fields; each world position is
	/// projected by the map camera, scaled from its pixel size to the rect and flipped to GUI y,
	/// and only icons inside the rect are drawn.
	/// </summary>
	void DisplayMap(float x, float y, float w, float h){
		float iconSize = h*0.08f;
		
		Camera camera_ = GetComponent<MapCamera>().GetCamera();
		GUI.DrawTexture(new Rect(x,y,w,h), camera_.targetTexture);
		Vector3 linkScreenPos = camera_.WorldToScreenPoint(player.transform.position);
		Vector2 linkPos = new Vector2(linkScreenPos.x*w/camera_.pixelWidth,h*(1-linkScreenPos.y/camera_.pixelHeight));
		if(linkPos.x > 0 && linkPos.x < w && linkPos.y > 0 && linkPos.y < h){
			// Rotates the avatar icon by the player's yaw around its own centre, then resets
			// GUI.matrix to identity so later drawing is not rotated.
			GUIUtility.RotateAroundPivot(player.transform.rotation.eulerAngles.y, new Vector2(x + linkPos.x, y + linkPos.y));
			GUI.DrawTexture(new Rect(x + linkPos.x-iconSize/2,y + linkPos.y-iconSize/2,iconSize,iconSize), mapAvatarIcon);
			GUI.matrix = Matrix4x4.identity;
		}
		
		GameObject[] npcs = GameObject.FindGameObjectsWithTag("NPC");
		foreach(GameObject npc in npcs){
			Vector3 screenPos = camera_.WorldToScreenPoint(npc.transform.position);
			linkPos = new Vector2(screenPos.x*w/camera_.pixelWidth,h*(1-screenPos.y/camera_.pixelHeight));
			if(linkPos.x > 0 && linkPos.x < w && linkPos.y > 0 && linkPos.y < h){
				GUI.DrawTexture(new Rect(x + linkPos.x-iconSize/2,y + linkPos.y-iconSize/2,iconSize,iconSize), mapNPCIcon);
			}
		}
		
		GameObject[] mapPoints = GameObject.FindGameObjectsWithTag("MapPoint");
		foreach(GameObject mapPoint in mapPoints){
			string mapName_ = mapPoint.GetComponent<MapPoint>().mapName;
			// A map point appears only once the story data holds its mapName plus "Map".
			if(!SaveData.story.ContainsKey(mapName_ + "Map")){
				continue;
			}
			
			Vector3 screenPos = camera_.WorldToScreenPoint(mapPoint.transform.position);
			linkPos = new Vector2(screenPos.x*w/camera_.pixelWidth,h*(1-screenPos.y/camera_.pixelHeight));
			if(linkPos.x > 0 && linkPos.x < w && linkPos.y > 0 && linkPos.y < h){
				GUI.DrawTexture(new Rect(x + linkPos.x-iconSize/2,y + linkPos.y-iconSize/2,iconSize,iconSize), mapPointIcon);
				string name_ = MasterManager.Get().globalLocalization.GetLine(mapPoint.GetComponent<MapPoint>().nameKey);
				skin.button.fontSize = (int)(24*MasterManager.fontFactor*Screen.height);
				// Label width is estimated at 0.015*h per character; the button font is set to 24
				// here and put back to 32 after the loop.
				float buttonWidth = name_.Length * 0.015f * h;
				float buttonHeight = 0.03f * h;
				
				Utils.OutlinedButton(new Rect(x + linkPos.x-buttonWidth * 0.5f,y + linkPos.y - iconSize/2 - buttonHeight,buttonWidth,buttonHeight), name_);
			}
		}
		
		skin.button.fontSize = (int)(32*MasterManager.fontFactor*Screen.height);
		GameObject[] savePoints = GameObject.FindGameObjectsWithTag("SavePoint");
		foreach(GameObject savepoint in savePoints){
			Vector3 screenPos = camera_.WorldToScreenPoint(savepoint.transform.position);
			linkPos = new Vector2(screenPos.x*w/camera_.pixelWidth,h*(1-screenPos.y/camera_.pixelHeight));
			if(linkPos.x > 0 && linkPos.x < w && linkPos.y > 0 && linkPos.y < h){
				GUI.DrawTexture(new Rect(x + linkPos.x-iconSize/2,y + linkPos.y-iconSize/2,iconSize,iconSize), mapActionIcon);
			}
		}
	}
}
