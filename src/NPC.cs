/*
 * Handles an NPC's dialogue and facing. GetStartDialogKey picks a dialogue key from npcName, the
 * parent's name and save data; Speak plays that key, and IsSpeakable tests whether one exists.
 * While tracking, the NPC turns toward the player on the horizontal plane. Otherwise it turns back
 * to the rotation stored by ReInitOrientation.
 */
using UnityEngine;

public class NPC : MonoBehaviour {

	public string npcName = string.Empty;
	private GameObject player = null;
	private bool trackingPlayer = false;

	private Quaternion initOrientation;
	private Quaternion goalOrientation;

	private Animator animator;

	void Init()
	{
		player = GameObject.FindGameObjectWithTag("Player");
		animator = GetComponentInChildren<Animator>();
	}

	// Use this for initialization
	void Start () {
		Init();
		ReInitOrientation();
	}
	
	public void ReInitOrientation()
	{
		initOrientation = transform.rotation;
	}

	public bool IsSpeakable()
	{
		return (GetStartDialogKey() != string.Empty);
	}

	private string GetStartDialogKey()
	{
		// A "reno" whose parent name matches neither case falls through to the empty key, so it is
		// not speakable.
		if (npcName == "reno") {
			if (transform.parent.name.Contains ("heroHome"))
				return "renoHeroHomeStart";
			else if( transform.parent.name.Contains("eagleIsland") ){
				if( SaveData.story.ContainsKey ("griffonEggFound") )
					return "WellDone";
				else
					return "renoEagleIslandStart";
			}

		} else if (npcName == "tal") {
			if (!SaveData.hero.IsMissionComplete ("theEgg"))
				return "talBrokenPontoon";
			else 
				return "talDefault";
		} else if (npcName == "terry") {
				// Shows the intro once, keyed by its own dialogue entry. After that the key
				// depends on whether the warehouse mission is complete.
				if (!SaveData.dialogs.ContainsKey ("earthIslandPostIntro"))
					return "earthIslandPostIntro";
				else if (SaveData.hero.IsMissionComplete ("thePirateWarehouse"))
					return "endDemo";
				else
					return "earthIslandPost";

		} else if (npcName == "masterJosh") {
			if (Utils.GetCurrentLevel ().Contains ("Tutorial"))
				return string.Empty;
			else
				return "masterJoshTutorialSelect";
		} else if (npcName == "constructionPanel") {
			return "constructionPanel";
		}

		return string.Empty;
	}

	public void Speak()
	{
		MasterManager.GetDialogPlayer().Play(GetStartDialogKey());
	}

	public void TrackPlayer()
	{
		trackingPlayer = true; 

		if (npcName == "tal")
			animator.SetBool ("IsSpeaking", true);
	}

	public void StopTrackPlayer()
	{
		trackingPlayer = false;

		if (npcName == "tal")
			animator.SetBool ("IsSpeaking", false);
	}

	// Update is called once per frame
	void Update () {
		// Tracking is dropped on every frame outside the Dialog state, so TrackPlayer only has
		// effect during dialogue.
		if (GameManager.GetInGameState() != GameManager.InGameState.Dialog)
			StopTrackPlayer();

		if (!player)
			Init ();
		if (!player)
			return;

		if (trackingPlayer) {
			Vector3 dir = player.transform.position - transform.position;
			// The vertical part is removed so that the NPC only turns about the vertical axis.
			dir = new Vector3(dir.x, 0.0f, dir.z).normalized;
			goalOrientation.SetLookRotation(dir);
		}
		else
			goalOrientation = initOrientation;
		
		// Each frame covers 10% of the remaining angle, so the turn eases out, and its speed
		// depends on the frame rate.
		transform.rotation = Quaternion.Slerp (transform.rotation, goalOrientation, 0.1f);
	}
}
