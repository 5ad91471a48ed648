/*
 * Runs dialogs through the shared DialogPlayer and checks the buttons, screen text, money, items,
 * missions and game state that the choices produce. Buttons lists answer labels and prices in
 * display order, Press sends Fire1, and Pad moves the selection. Some lines appear only after a
 * delay, so text is checked after runs of frames.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DialogTests : GameTest
{
	// Moves the pad selection one step with the vertical axis.
	static void Pad(float vertical)
	{
		Input.SetAxis("Vertical", vertical);
		Engine.Step();
		Input.SetAxis("Vertical", 0f);
		Engine.Step();
	}

	[Fact]
	public void TalSellsTheFruitWhenTheHeroCanPay()
	{
		PlayInLevel("thiefGuild");
		SaveData.hero.money = 10;
		DialogPlayer player = MasterManager.GetDialogPlayer();
		player.Play("talDefault");
		Engine.Step();
		// Each answer is listed with its price: the fruit at 5, the bombs at 40, then the free way
		// out.
		Assert.Equal(new[] { "A regeneration fruit", "5", "Some bombs", "40", "Nothing, thanks." }, Buttons());
		Assert.Contains("Tal", Screen());
		Engine.Run(60);
		// The first answer is selected, so this buys the fruit: 10 - 5 = 5 coins left.
		Press("Fire1");
		Assert.Equal(5, SaveData.hero.money);
		Assert.True(SaveData.hero.items[(int)ItemName.RegenFruit].enabled);
		Assert.Contains("Money -5", Screen());
		Assert.Equal("talDefaultFruit", player.GetDialog().GetCurrentKey());
		// The next line's text is not shown at once; it appears after 30 more frames.
		Assert.DoesNotContain("A fruit from my garden. Eat it when you're hurt.", Screen());
		Engine.Run(30);
		Assert.Contains("A fruit from my garden. Eat it when you're hurt.", Screen());
		Press("Fire1");
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		// Leaving the dialog counts once in GetNbQuit.
		Assert.Equal(1, player.GetNbQuit());
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void TalRefusesTheBombsWithoutEnoughMoneyAndNothingEndsTheTalk()
	{
		PlayInLevel("thiefGuild");
		SaveData.hero.money = 10;
		DialogPlayer player = MasterManager.GetDialogPlayer();
		player.Play("talDefault");
		// The bombs cost 40 against 10 coins, so the purchase is refused, nothing is spent and the
		// dialog stays on talDefault.
		Pad(-1f);
		Press("Fire1");
		Assert.Contains("Not enough money", Screen());
		Assert.Equal(10, SaveData.hero.money);
		Assert.False(SaveData.hero.items[(int)ItemName.Bomb].enabled);
		Assert.Equal("talDefault", player.GetDialog().GetCurrentKey());
		Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
		Pad(1f);
		Pad(1f);
		Press("Fire1");
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		Assert.Equal(10, SaveData.hero.money);
	}

	[Fact]
	public void TerrySpokenToTellsHisLinesOffersTheTripsAndTakesTheHeroThere()
	{
		GameObject hero = PlayInLevel("thiefGuild");
		GameObject terry = new GameObject("terry");
		terry.AddComponent<NPC>().npcName = "terry";
		Box("speakZone", hero.transform.position, Vector3.one * 2f, "NPC", true).transform.parent = terry.transform;
		SaveData.hero.money = 2;
		Engine.Run(2);
		Assert.Contains("Speak", Screen());
		Press("Fire1");
		// Two presses pass the greeting; the test expects two tall black stripes at GUI depth 20
		// during the dialog.
		Press("Fire1");
		Assert.Contains("Hello! My boats go to every island, two coins a trip.", Screen());
		Assert.Equal(2, GUI.lastFrame.Count(r => r.depth == 20 && r.text == "<black>" && r.rect.height > 10f));
		Assert.Equal("earthIslandPostIntro", MasterManager.GetDialogPlayer().GetDialog().GetCurrentKey());
		Press("Fire1");
		Engine.Run(40);
		Press("Fire1");
		// Terry's intro enables the pirate warehouse mission before offering the trips.
		Assert.True(SaveData.hero.IsMissionEnabled("thePirateWarehouse"));
		Assert.Contains("Get Terry's cargo back from the pirate warehouse.", Screen());
		Assert.Equal(new[] { "Home", "2", "Pirate Warehouse", "2", "Nowhere" }, Buttons());
		// The first trip, Home, costs the hero's 2 coins and loads heroHome within 150 frames.
		Press("Fire1");
		Assert.Equal(0, SaveData.hero.money);
		Engine.Run(150);
		Assert.Equal("heroHome", Application.loadedLevelName);
		Assert.Empty(Exceptions());
	}

	[Fact]
	public void DialogLauncherPlaysItsDialogOnceThenGoes()
	{
		GameObject hero = PlayInLevel("thiefGuild");
		GameObject launcher = Box("launcher", hero.transform.position, Vector3.one * 2f, "Untagged", true);
		launcher.AddComponent<DialogLauncher>().dialogKey = "constructionPanel";
		Engine.Run(40);
		Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
		Assert.Contains("Under construction. This way will open later.", Screen());
		Press("Fire1");
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		// Stepping out of the trigger and back in must not replay the dialog; the launcher is
		// expected to have removed itself.
		launcher.transform.position += Vector3.right * 10f;
		Engine.Run(2);
		launcher.transform.position -= Vector3.right * 10f;
		Engine.Run(2);
		Assert.False(launcher);
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		// A dialog file of its own, ending with a newline, whose speaker is eddy.
		GameObject eddy = new GameObject("eddy");
		// Unity delays Awake on an inactive object, so the player's fields are all set before
		// activation starts autoplay.
		eddy.SetActive(false);
		DialogPlayer own = eddy.AddComponent<DialogPlayer>();
		own.dialogFile = new TextAsset("key\tspeaker\tline\tanswers\tquits\tactions\neddyHi\teddy\teddyHi\t\tX\t\n");
		// The localization columns are fr then en; the screen is expected to show the en text.
		own.localizationFile = new TextAsset("key\tfr\ten\neddyHi\tSalut\tHi\n");
		own.autoPlay = true;
		eddy.SetActive(true);
		Engine.Run(5);
		Assert.Contains("Hi", Screen());
		Assert.Empty(Exceptions());
	}
}
