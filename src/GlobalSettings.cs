/*
 * On scene start, locks the cursor and restores normal time scale.
 */
using UnityEngine;

public class GlobalSettings : MonoBehaviour
{
	void Start()
	{
		Screen.lockCursor = true;
		Time.timeScale = 1;
	}
	
	void Update()
	{
	}
}
