using UnityEngine;

public class WeatherManager : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () {
	}


	/* 
	 * Singleton methods
	 */
	public static WeatherManager Get()
	{
		GameObject manager = GameObject.FindGameObjectWithTag("WeatherManager");
		if (manager == null)
			manager = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/weatherManager"));
		return manager.GetComponent<WeatherManager> ();
	}
}
