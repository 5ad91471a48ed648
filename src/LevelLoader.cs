using UnityEngine;


public class LevelLoader : MonoBehaviour {

	public TextAsset levelText;
	// Use this for initialization
	void Start () {
	
		string str = levelText.text;
		string[] l = str.Split('\n');
		foreach(string s in l)
		{
			Debug.Log(s);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
