/*
 * Shows queued sentences in a speech bubble above this object. Start builds a hidden root holding
 * a bubble and a text mesh. Update turns the root toward the camera, shows the front sentence
 * until its time runs out and then removes it, and shrinks the bubble away once the queue is
 * empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class Speaker : MonoBehaviour {

	public GUISkin skin;
	public Vector3 localOffset;

	private GameObject bubble;
	private GameObject text;
	private GameObject global;

	private TextMesh textMesh;

	private class Sentence{
		/// <summary>
		/// Display time is 0.3 s per character, so a 10-character sentence is shown for 3 s.
		/// </summary>
		public static float timePerLetter = 0.30f;

		public Sentence(string w){
			words = w;
			time = timePerLetter*w.Length;
			color = Color.white;
		}

		public Sentence(string w, Color c){
			words = w;
			time = timePerLetter*w.Length;
			color = c;
		}

		public string words;
		public float time;
		public Color color;
	}

	List<Sentence> sentences = new List<Sentence>();

	public void AddSentence(string s, Color c)
	{
		sentences.Add(new Sentence(s,c));
	}
	public void AddSentence(string s)
	{
		sentences.Add(new Sentence(s));
	}

	/// <summary>
	/// Replacing clears the whole queue, so the new sentence is shown next.
	/// </summary>
	public void ReplaceSentence(string s)
	{
		sentences.Clear();
		sentences.Add(new Sentence(s));
	}

	public void ReplaceSentence(string s, Color c)
	{
		sentences.Clear();
		sentences.Add(new Sentence(s, c));
	}
	
	void Start () {
		global = new GameObject("globalText");
		global.transform.parent = this.transform;
		// The root starts at zero scale and stays hidden until Update grows it.
		global.transform.localScale = Vector3.zero;
		global.transform.localPosition = localOffset;

		bubble = Utils.Instantiate("Prefabs/Utils/bubble");
		bubble.transform.parent = global.transform;
		bubble.transform.localScale = new Vector3(2.0f,1.0f,1.0f);
		bubble.transform.localPosition = Vector3.zero;

		text = Utils.Instantiate ("Prefabs/Utils/dialogText");
		text.transform.parent = global.transform;
		text.transform.localPosition = new Vector3(0.0f, 0.65f, 0.05f);
		text.transform.localScale = new Vector3(0.04f, 0.04f, 0.04f);
		textMesh = text.GetComponentInChildren<TextMesh>();
	}

	void Update () {
		global.transform.localPosition = localOffset;

		float normalizedDistance = 1.0f;
		if (Camera.main != null) {
				global.transform.LookAt (new Vector3 (Camera.main.transform.position.x, global.transform.position.y, Camera.main.transform.position.z));

				float dist = Vector3.Distance (Camera.main.transform.position, global.transform.position);
				// Within 4 units of the camera, the bubble shrinks with distance. At 2 units away
				// its target scale is 0.5.
				normalizedDistance = Mathf.Clamp(dist / 4.0f, 0.0f, 1.0f);
		}

		if(sentences.Count > 0)
		{
			global.transform.localScale = Vector3.Lerp (global.transform.localScale, (normalizedDistance) * Vector3.one, 10.0f * Time.deltaTime);

			Sentence stn = sentences[0];

			Color32 c = stn.color;
			// The colour is written as rrggbbaa hex for the rich-text colour tag. White becomes
			// ffffffff.
			string hex = c.r.ToString("x2") + c.g.ToString("x2") + c.b.ToString("x2") + c.a.ToString("x2");

			textMesh.text = "<color=\""+"#"+hex+"\">" + stn.words + "</color>";
			// The bubble is 0.25 wide per character of the sentence.
			bubble.transform.localScale = new Vector3(0.25f*stn.words.Length,1.0f,1.0f);
			stn.time -= Time.deltaTime;

			if(stn.time < 0.0f)
				sentences.RemoveAt(0);
		}
		else
			global.transform.localScale = Vector3.Lerp (global.transform.localScale, Vector3.zero, 10.0f*Time.deltaTime); 
	}

}
