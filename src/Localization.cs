/*
 * Texts by key, one column per language. The text is tab-separated: a header row, then
 * "key <tab> language 0 <tab> language 1 ...". "\n" written in a text is a line break.
 */
using UnityEngine;
using System.Collections.Generic;

public class Localization
{
	Dictionary<string, string[]> lines = new Dictionary<string, string[]>();

	public void LoadFromString(string text)
	{
		string[] rows = text.Split('\n');
		for (int i = 1; i < rows.Length; i++)
		{
			string[] columns = rows[i].TrimEnd('\r').Split('\t');
			string key = columns[0].Trim();
			if (key == string.Empty || columns.Length < 2)
			{
				continue;
			}
			string[] texts = new string[columns.Length - 1];
			for (int c = 1; c < columns.Length; c++)
			{
				texts[c - 1] = columns[c].Replace("\\n", "\n");
			}
			lines[key] = texts;
		}
	}

	public string GetLine(string key)
	{
		return GetLine(key, PlayerPrefs.GetInt("Language", 1));
	}

	// A key with no text gives the key itself.
	public string GetLine(string key, int language)
	{
		string[] texts;
		if (key == null || !lines.TryGetValue(key, out texts))
		{
			return key ?? string.Empty;
		}
		return texts[Mathf.Clamp(language, 0, texts.Length - 1)];
	}
}
