/*
 * Each frame after a one-second delay, finds which "Zone" sphere contains the active camera and
 * shows that zone's localized name when a different zone is entered.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
	private string lastInZone = string.Empty;
	private string inZone = string.Empty;

	private float delay = 1.0f;

	void Start(){	
	}
	
	public static LevelManager Get()
	{
		GameObject g = GameObject.FindGameObjectWithTag("LevelManager");
		if (g == null)
		{
			g = (GameObject)(Instantiate(Resources.Load("Prefabs/Utils/Managers/levelManager")));
		}
		return g.GetComponent<LevelManager>();
	}
	
	void Update ()
	{
		if(delay > 0.0f)
		{
			delay -= Time.deltaTime;
			return;
		}
		
		GameObject cam = Utils.GetActiveCamera();
		
		if(!cam) return;		
		if(GameManager.GetGameState() != GameManager.GameState.Game) return;
		
		GameObject[] zones = GameObject.FindGameObjectsWithTag("Zone");
		
		inZone = string.Empty;
		
		foreach(GameObject zone in zones)
		{
			float dist = (cam.transform.position - zone.transform.position).magnitude;
							
			// Radius is half the X scale: a scale of 40 gives 20. When several zones match, the
			// last one found wins.
			if(dist < zone.transform.localScale.x/2.0f)
			{
				inZone = Utils.GetLevelOf(zone);
				
			}								
		}
		
		// Leaving all zones clears the value without notifying, so re-entering the same zone
		// notifies again.
		if(inZone != lastInZone && inZone != string.Empty)
		{
			string str = MasterManager.Get().globalLocalization.GetLine(inZone);
			
			Debug.Log("ZOOOOOOOOOOOONE " + inZone + " " + str);
			NotificationManager.Get().SetLocation(str);
		}
		
		
		lastInZone = inZone;
	}
	
	void OnLevelWasLoaded(int level)
	{
		delay = 1.0f;
	}
}
