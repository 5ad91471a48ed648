/*
 * Checks the localization tables. Every global key the code asks for, and every key named in the
 * dialogs table, must have a line in both languages. GetLine must follow the Language preference
 * and hand back a missing key unchanged, and the title menu must use the stored language. Lookups
 * that return the key itself count as missing, which is how the first two tests find gaps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TextsTests : GameTest
{
	// Every key src/*.cs asks of MasterManager.globalLocalization, the composed ones spelt out.
	static readonly string[] globalKeys =
	{
		// MasterManager
		"godMode", "gameUnderDev",
		// MenuManager
		"newGame", "continue", "quit", "resume", "backToTitle", "save", "back",
		// HUDManager: action prompts, link menu, missions (SaveData) + Who/Where/What, inventory (StoryManager, dialogs) + Name/Desc
		"use", "open", "activate", "speak", "look", "callTurtle", "leaveTurtle",
		"linkMissions", "linkInventory", "linkMaps", "from", "where", "desc", "reward",
		"theEgg", "theEggWho", "theEggWhere", "theEggWhat",
		"thePirateWarehouse", "thePirateWarehouseWho", "thePirateWarehouseWhere", "thePirateWarehouseWhat",
		"linkInventoryName", "linkInventoryDesc", "eggInventoryName", "eggInventoryDesc",
		// Ia
		"pirateWonder0", "pirateWonder1", "pirateWonder2", "pirateTrack0", "pirateTrack1", "pirateTrack2",
		"pirateOuch0", "pirateOuch1", "pirateOuch2", "pirateSleep", "pirateFloat0", "pirateFloat1", "pirateFloat2",
		// LevelManager: the levels' zone names
		"thiefGuild", "heroHome", "eagleIsland", "pirateWarehouse",
		// NotificationManager: weapon wheel, and the help keys the dialogs' Help actions pass
		"weaponSelectionHelp", "helpMove", "helpClimb", "helpAction", "helpSneak", "helpSwim",
		// CreditsManager: the titles of credits.txt
		"creditsGame", "creditsCode", "creditsArt", "creditsMusic", "creditsThanks"
	};

	static Localization Load(string file)
	{
		Localization texts = new Localization();
		texts.LoadFromString(((TextAsset)Resources.Load("Texts/" + file)).text);
		return texts;
	}

	[Fact]
	public void GlobalTextsHoldEveryKeyTheCodeAsksForInEachLanguage()
	{
		Localization texts = Load("globalLocalization");
		// Indices 0 and 1 are the two cells after the key, French then English, as the header in
		// the lookup test shows.
		for (int language = 0; language < 2; language++)
		{
			// A line that is blank once trimmed fails just as one that returns the key does.
			Assert.DoesNotContain(globalKeys, k => texts.GetLine(k, language) == k || texts.GetLine(k, language).Trim() == string.Empty);
		}
	}

	[Fact]
	public void DialogTextsHoldEverySpeakerLineAnswerAndHintOfTheDialogs()
	{
		Localization texts = Load("dialogsLocalization");
		List<string> keys = new List<string> { "eddy", "garry", "money", "notEnoughMoney", "thiefGuild", "heroHome", "pirateWarehouse", "noWhere", "tutorialBo", "tutorialSlingshot", "nothing" };
		// Skips the header row and blank rows of the tab-separated dialogs table.
		foreach (string row in ((TextAsset)Resources.Load("Texts/dialogs")).text.Split('\n').Skip(1).Where(r => r.Trim() != string.Empty))
		{
			// Rows may end in \r, which is trimmed before splitting on tabs; columns 1 and 2 are
			// taken whole as keys.
			string[] columns = row.TrimEnd('\r').Split('\t');
			keys.Add(columns[1]);
			keys.Add(columns[2]);
			// For a column 3 such as "x yes|y no", each answer's last word, here yes and no, is
			// the key.
			if (columns[3].Contains('|'))
			{
				keys.AddRange(columns[3].Split('|').Select(a => a.Split(' ').Last()));
			}
			string[] words = columns[5].Split(' ', '|');
			// Takes each word that follows a Hint word, after splitting on spaces and |; "Hint
			// tip|Move" gives tip.
			keys.AddRange(words.Where((w, i) => i > 0 && words[i - 1] == "Hint"));
		}
		// Unlike the global check, blank lines pass here; only a key returned unchanged fails.
		Assert.DoesNotContain(keys, k => texts.GetLine(k, 0) == k || texts.GetLine(k, 1) == k);
	}

	[Fact]
	public void LocalizationFollowsTheLanguageAndGivesAMissingKeyBack()
	{
		Localization texts = new Localization();
		// The escaped \n in the English cell must become a real newline, and the row for only has
		// a French cell and nothing else.
		texts.LoadFromString("key\tfr\ten\r\nhello\tBonjour\tHello\\nthere\r\nonly\tSeul\r\n");
		PlayerPrefs.SetInt("Language", 0);
		Assert.Equal("Bonjour", texts.GetLine("hello"));
		PlayerPrefs.SetInt("Language", 1);
		Assert.Equal("Hello\nthere", texts.GetLine("hello"));
		// With language 1 selected, a row with no English cell falls back to its French one.
		Assert.Equal("Seul", texts.GetLine("only"));
		Assert.Equal("missingKey", texts.GetLine("missingKey"));
		Assert.Equal(string.Empty, texts.GetLine(null));
	}

	[Fact]
	public void TheTitleMenuSpeaksTheChosenLanguage()
	{
		PlayerPrefs.SetInt("Language", 0);
		Boot();
		Engine.Run(5);
		// Boot must keep the language already stored rather than replace it.
		Assert.Equal(0, PlayerPrefs.GetInt("Language"));
		Assert.Equal(new[] { "Nouvelle partie", "Quitter" }, Buttons());
	}
}
