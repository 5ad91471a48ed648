/*
 * Scrolls a tab-separated credits text up the screen and returns to the title menu once the last
 * line has passed the top. Start parses the text into lines, Update moves the shared y offset, and
 * OnGUI draws every line from that offset.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CreditsManager : MonoBehaviour {
	struct Line {
		public string format;
		public List<string> line;
	};
	List<Line> lines = new List<Line>();
	public TextAsset text;
	public GUISkin skin;
	float y = Screen.height;
	// Use this for initialization
	void Start () {
		String res = text.text;
		List<String> listLines = new List<string>(res.Split('\n'));
		foreach(String line in listLines) {
			// The first tab-separated piece is the format and the rest are the text; a line with
			// no tab, such as "Hello", gets format "Hello" and one empty text, so it draws as a
			// blank row.
			string[] pieces = line.Split('\t');
			Line newLine;
			newLine.format = pieces[0];
			newLine.line = new List<string>(pieces);
			newLine.line.RemoveAt(0);
			if(newLine.line.Count == 0)
				newLine.line.Add(string.Empty);
			lines.Add(newLine);
		}

	}
	
	// Update is called once per frame
	void Update () {
		if(GameManager.GetGameState() == GameManager.GameState.Menu)
			return;
		y -= 0.1f*Screen.height*Time.deltaTime;
	}
	void OnGUI() {
		if(GameManager.GetGameState() == GameManager.GameState.Menu)
			return;
		float screenW = Screen.width;
		float screenH = Screen.height;
		int offset = 0;
		GUI.skin = skin;
		GUI.depth = 15;
		float fontFactor = MasterManager.fontFactor*Screen.height;
		GUIStyle style = skin.GetStyle("credits");
		style.fontSize = (int)(32f*fontFactor);
		foreach(Line l in lines) {
			string toDisplay = l.line[0];
			style.normal.textColor = Color.white;
			if(l.format.Contains("title")) {
				style.normal.textColor = Color.yellow;
				toDisplay = MasterManager.Get().globalLocalization.GetLine(l.line[0]);
			}
			if(l.format.Contains("link")) {
				style.normal.textColor = Color.cyan;
			}
			Utils.OutlinedLabel(new Rect(0, y + offset*screenH*0.05f, screenW, screenH*.05f), toDisplay, style);
			offset++;
		}
		
		// Rows are 5% of the screen high and y drops a tenth of the screen height per second: 40
		// rows at 1000 pixels span 2000, so with y starting at 1000 this fires after about 30
		// seconds.
		if(y+lines.Count*screenH*0.05f < 0f && GameManager.GetGameState() != GameManager.GameState.Loading) {
			StoryManager.Get().LoadLevel("titleMenu");
		}
	}
}
