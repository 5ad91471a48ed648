/*
 * Holds a conversation parsed from tab-separated text, keyed by line id. Each row maps to columns:
 * speaker, line key, an answer spec, quit flags and actions. LoadFromString fills the table and
 * picks the first key. SetCurrentKey moves to a line and rebuilds four index-aligned answer lists,
 * either from the row or, for "special" rows, from level and save progress. Next reads the chosen
 * answer's quit flag and next key and advances. The answer lists exist only after a successful
 * SetCurrentKey, so the answer getters need that call first.
 */
using UnityEngine;
using System.Collections.Generic;

public class Dialog {

	Dictionary<string, List<string>> dialog = new Dictionary<string, List<string>>();
	string currentKey;
	string firstKey;

	List<string> answerKeys;
	List<string> answerNexts;
	List<string> answerActions;
	List<string> answerQuits;

	public void LoadFromString(string dialogString)
	{
		List<string> lines = new List<string>(dialogString.Split('\n'));
		// The first line is dropped as a header row.
		lines.RemoveAt(0);
		foreach(string line in lines)
		{
			string[] lineWords = line.Split('\t');
			
			string key = lineWords[0];
		
			List<string> realLines = new List<string>(lineWords);
			realLines.RemoveAt(0);
		
			key = key.Replace(" ", string.Empty);
		
			// A row with a key needs at least two columns after it; only speaker and line key lose
			// their spaces.
			for(int i=0; i<2 && i<realLines.Count; i++)
				realLines[i] = realLines[i].Replace(" ", string.Empty);

			// Rows with an empty key are skipped silently; for a duplicate key the first row is
			// kept and an error is logged.
			if(!dialog.ContainsKey(key) && key != string.Empty)
			{
				dialog.Add(key, realLines);
			}
			else if(key != string.Empty) Debug.LogError("Dialog key already exists : "+key);
		}
		firstKey = new List<string> (dialog.Keys)[0];
		currentKey = firstKey;
	}

	/// <summary>
	/// Lists distinct raw speaker names in key order, without the level-based substitution that
	/// GetCharacter applies.
	/// </summary>
	public List<string>	GetAllCharacterKeys()
	{
		List<string> keys = new List<string>();
		List<string> dialogKeys = new List<string> (dialog.Keys);
		foreach(string key in dialogKeys)
		{
			string char_tmp = dialog[key][0];
			if(!keys.Contains(char_tmp)) 
			{
				keys.Add(char_tmp);
			}
		}
		return keys;
	}
	
	public string GetFirstKey()
	{
		return firstKey;
	}
	
	public string GetCurrentKey()
	{
		return currentKey;
	}

	public string GetCharacter()
	{
		if(dialog.ContainsKey(currentKey))
		{
			if(dialog[currentKey][0] == "terry")
			{
				string level = Utils.GetCurrentLevel();
				if(level == "thiefGuild") return "eddy";
				if(level == "pirateWarehouse") return "garry";
				return dialog[currentKey][0];
			}
			return dialog[currentKey][0];
		}
		return string.Empty;
	}
	
	public string GetLineKey()
	{
		if(dialog.ContainsKey(currentKey))
			return dialog[currentKey][1];
		return string.Empty;
	}

	/// <summary>
	/// An empty or unknown key leaves the current line and its answers untouched, so an answer with
	/// an empty next keeps the conversation in place.
	/// </summary>
	public void SetCurrentKey(string newKey)
	{
		if(newKey != string.Empty && dialog.ContainsKey(newKey))
		{
			currentKey = newKey;
			ParseAnswers();
		}
		Debug.Log("current Key "+ currentKey);
	}
	
	/// <summary>
	/// Column 2 is split on '|'. A lone one-word entry is only a continuation: it adds a next but
	/// no answer key, so GetAnswersCount is 0. Among several entries, a one-word entry is an answer
	/// key with an empty next. A two-word entry is "next key". For example, "lineB|lineC ansC"
	/// gives keys [lineB, ansC] and nexts ["", lineC]. Entries of three or more words are dropped.
	/// </summary>
	void ParseAnswers()
	{
		answerActions = new List<string>();
		answerNexts = new List<string>();
		answerKeys = new List<string>();		
		answerQuits = new List<string>();
		
		string[] na = dialog[currentKey][2].Split('|');
		if(na.Length == 1 && na[0] == "special")
		{
			SpecialParseAnswers();
			return;
		}
		
		foreach(string answer in na)
		{
			Debug.Log("parse answer "+answer);
			string[] actLine = answer.Split(new char[]{ ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			if(actLine.Length == 1)
			{
				if(na.Length == 1)
				{
					answerNexts.Add(actLine[0]);
				}
				else
				{
					answerNexts.Add(string.Empty);
					answerKeys.Add(actLine[0]);
				}
			}
			else if(actLine.Length == 2)
			{
				answerNexts.Add(actLine[0]);
				answerKeys.Add(actLine[1]);
			}
		}
		
		// Quit flags and actions are matched to answers by index, so each row must keep the same
		// '|' count across these columns.
		answerQuits = new List<string>(dialog[currentKey][3].Split('|'));
		answerActions = new List<string>(dialog[currentKey][4].Split('|'));
	}
	
	/// <summary>
	/// Each choice appends one entry to all four lists, keeping them aligned. Travel options skip
	/// the current level, and pirateWarehouse appears only once that mission is enabled. "noWhere"
	/// moves to earthIslandPostBye with an empty quit flag, so the conversation continues.
	/// </summary>
	void SpecialParseAnswers()
	{
		string level = Utils.GetCurrentLevel();
		if(GetCurrentKey().Contains("earthIslandPost"))
		{
			if(level != "thiefGuild")
			{
				answerKeys.Add("thiefGuild");
				answerNexts.Add(string.Empty);
				answerQuits.Add("X");
				answerActions.Add("Money -2 LoadLevel thiefGuild");
			}
			if(level != "heroHome")
			{
				answerKeys.Add("heroHome");
				answerNexts.Add(string.Empty);
				answerQuits.Add("X");
				answerActions.Add("Money -2 LoadLevel heroHome");
			}
			if(level != "pirateWarehouse" && SaveData.hero.IsMissionEnabled("thePirateWarehouse"))
			{
				answerKeys.Add("pirateWarehouse");
				answerNexts.Add(string.Empty);
				answerQuits.Add("X");
				answerActions.Add("Money -2 LoadLevel pirateWarehouse");
			}
			
			answerKeys.Add("noWhere");
			answerNexts.Add("earthIslandPostBye");
			answerQuits.Add(string.Empty);
			answerActions.Add(string.Empty);
		}
		if(GetCurrentKey() == "masterJoshTutorialSelect")
		{
			if(!SaveData.story.ContainsKey("tutorialBoDone"))
			{
				answerKeys.Add("tutorialBo");
				answerNexts.Add(string.Empty);
				answerQuits.Add("X");
				answerActions.Add("Money -30 Story tutorialBoToDo LoadLevel thiefGuild");
			}
			if(!SaveData.story.ContainsKey("tutorialSlingshotDone"))
			{
				answerKeys.Add("tutorialSlingshot");
				answerNexts.Add(string.Empty);
				answerQuits.Add("X");
				answerActions.Add("Money -30 Story tutorialSlingshotToDo LoadLevel thiefGuild");
			}
			answerKeys.Add("nothing");
			answerNexts.Add(string.Empty);
			answerQuits.Add("X");
			answerActions.Add(string.Empty);
		}
	}
	
	public int GetAnswersCount()
	{
		return answerKeys.Count;
	}
	
	/// <summary>
	/// Only the upper bound is checked: too large an index yields an empty string, while a negative
	/// one makes the list indexer throw.
	/// </summary>
	public string GetAnswerKey(int nb)
	{
		if(nb < answerKeys.Count)
			return answerKeys[nb];
		return string.Empty;
	}
	
	public string GetAnswerNext(int nb)
	{
		if(nb < answerNexts.Count)
			return answerNexts[nb];
		return string.Empty;
	}
	
	public string GetAnswerAction(int nb)
	{
		if(nb < answerActions.Count)
			return answerActions[nb];
		return string.Empty;
	}
	
	public string GetAnswerQuits(int nb)
	{
		if(nb < answerQuits.Count)
			return answerQuits[nb];
		return string.Empty;
	}
	
	public string GetAction()
	{
		return GetAction(0);
	}
	
	public string GetAction(int n)
	{
		if(dialog.ContainsKey(currentKey))
		{
			return GetAnswerAction(n);
		}
		return string.Empty;
	}
	
	public bool IsLastDialog()
	{
		return IsLastDialog(0);
	}
	
	/// <summary>
	/// A non-empty quit entry marks that answer as ending the dialog; an unknown current key always
	/// counts as last.
	/// </summary>
	public bool IsLastDialog(int n)
	{
		if(dialog.ContainsKey(currentKey))
		{
			return GetAnswerQuits(n) != string.Empty;
		}
		return true;
	}
	
	public bool Next(int answer)
	{
		Debug.Log("Dialog Next "+answer);
		// The quit flag is read before SetCurrentKey rebuilds the answer lists for the new line;
		// true means the conversation continues.
		bool res = !IsLastDialog(answer);
		
		SetCurrentKey(GetAnswerNext(answer));
		Debug.Log("Dialog Next returns : "+res);
		return res;
	}
}
