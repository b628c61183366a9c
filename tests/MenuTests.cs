/*
 * Each test starts the menu on its own prefs path and checks screens as lines of Look. Progress
 * set through GameManager shows on the menu only after a new Host.Start on the same path, or after
 * a reload such as the one BackFromBattle does. The tests cover which screen opens, locked and
 * open campaigns and levels, the switches kept across restarts, reset, the rate prompt, escape and
 * the achievement tile.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The menu's jobs, from the host's commands on a new prefs file.
public class MenuTests
{
	readonly string prefs = Host.NewPrefs();

	static GameManager Manager() { return GameManager.findGameManager(); }

	/// <summary>
	/// Marks a battle as played and reloads scene 0 over two frames, as coming back from a battle
	/// would.
	/// </summary>
	static void BackFromBattle(Game game) {
		Manager().setBattlePlayed(true);
		Application.LoadLevel(0);
		game.Frames(2);
	}

	[Fact]
	public void OpeningShowsTheMainMenuWithTheRankAndABattleLeadsBackToTheCampaigns() {
		Game game = Host.Start(prefs);
		string look = game.Look();
		// A fresh player is a PRIVATE with 0 of 5, and the menu opens on the main menu.
		Assert.Contains("[MainMenu]\n  Rank: \"RANK: PRIVATE [0/5]\"", look);
		Assert.DoesNotContain("[Campaigns]", look);

		// Leaving a battle through the options opens the campaign list, not the main menu.
		game = Host.Start(prefs, level: Game.FirstLevelIndex(0) + 1);
		game.Press("OptionsButton");
		game.Wait(1);
		game.Press("LevelSelection");
		game.Wait(1);
		look = game.Look();
		Assert.Contains("[Campaigns]", look);
		Assert.DoesNotContain("[MainMenu]", look);
	}

	[Fact]
	public void TheCarouselShowsOpenAndLockedCampaignsAndItsDotsFollowTheList() {
		Game game = Host.Start(prefs);
		// 15 levels with 2 stars each give 30 of 45. That opens campaign 2, while campaign 3 stays
		// disabled.
		for (int i = 0; i < 15; i++) Manager().setLevelPassed(i, 0, 2);
		game = Host.Start(prefs);
		game.Press("Play");
		string look = game.Look();
		Assert.Contains("button Campaign1\n  Stars: \"30 / 45\"\n  button Campaign2\n  Stars: \"0 / 45\"\n  button Campaign3 (disabled)", look);
		game.Press("Dot2");
		// Dot2 snaps the scroll list to item index 1 and marks only Dot2.
		Assert.Equal(1, ((UIScrollList[])Object.FindObjectsOfType(typeof(UIScrollList)))[0].snappedItem);
		Assert.Contains("radio Dot1 False\n  radio Dot2 True", game.Look());
		// A disabled campaign does nothing, so the campaign list stays.
		game.Press("Campaign3");
		Assert.Contains("[Campaigns]", game.Look());
		game.Press("Campaign2");
		look = game.Look();
		Assert.Contains("CampaignTitle2(Clone): \"CAMPAIGN 2\"", look);
		Assert.Contains("button Level1\n  Number: \"1\"\n  button Level2\n  (Lock)", look);
	}

	[Fact]
	public void AnOpenLevelLoadsHalfASecondAfterTheLoadingPanelAndALockedOneDoesNothing() {
		Game game = Host.Start(prefs);
		game.Press("Play");
		game.Press("Campaign1");
		// Level2 is locked, so no loading panel shows. Level1 shows it, the menu remains until 0.5
		// seconds, and then the intro is loaded.
		game.Press("Level2");
		Assert.DoesNotContain("[Loading]", game.Look());
		game.Press("Level1");
		Assert.Contains("[Loading]", game.Look());
		Assert.NotNull(GameObject.Find("Menu"));
		game.Wait(0.5f);
		Assert.Null(GameObject.Find("Menu"));
		Assert.True(GameObject.Find("GameEngine").GetComponent<GameEngine>().isIntro);
	}

	[Fact]
	public void MusicAndSoundSwitchesShowOnTheRadiosAndOutliveARestart() {
		Game game = Host.Start(prefs);
		game.Press("Options");
		// Music and sound are both on for a fresh player. After the switches are turned off, the
		// radios still show them off after a restart, and no music plays.
		Assert.Contains("radio MusicOn True\n  radio MusicOff False\n  radio SoundOn True\n  radio SoundOff False", game.Look());
		game.Press("MusicOff");
		game.Press("SoundOff");
		Assert.False(Manager().audio.isPlaying);

		game = Host.Start(prefs);
		game.Press("Options");
		Assert.Contains("radio MusicOn False\n  radio MusicOff True\n  radio SoundOn False\n  radio SoundOff True", game.Look());
		Assert.False(Manager().audio.isPlaying);
		Assert.False(Manager().isSoundPlaying());
	}

	[Fact]
	public void ResetAsksFirstThenClearsProgressAndMoney() {
		Game game = Host.Start(prefs);
		Manager().setLevelPassed(0, 0, 3);
		Manager().increasePlayerMoney(300);
		game.Press("Options");
		// Reset asks first. No goes back to the options with the progress kept, and Yes clears it,
		// puts green back at 100 money and returns to the main menu.
		game.Press("Reset");
		Assert.Contains("ALL DATA AND GAME STATE WILL BE LOST", game.Look());
		game.Press("No");
		Assert.Contains("[Options]", game.Look());
		Assert.Equal(1, Manager().getPassedLevelsNumber());

		game.Press("Reset");
		game.Press("Yes");
		Assert.Equal(0, Manager().getPassedLevelsNumber());
		Assert.Equal(100, Manager().getPlayerManagerData(PlayerColor.GREEN).money);
		Assert.Contains("[MainMenu]", game.Look());
	}

	[Fact]
	public void TheRatePromptPaysOnceAndTheStoreAndLikeAddressesOpen() {
		Game game = Host.Start(prefs);
		// Seven passed levels in campaign index 1 bring up the rate question on return from a
		// battle. Yes opens a market address and pays 1000.
		for (int i = 0; i < 7; i++) Manager().setLevelPassed(i, 1, 1);
		int money = Manager().getPlayerManagerData(PlayerColor.GREEN).money;
		BackFromBattle(game);
		Assert.Matches(@"WOULD YOU LIKE TO RATE 5 .+ TO GET \$1000\?", game.Look());
		game.Press("Yes");
		Assert.Contains(EngineHost.OpenedUrls, u => u.StartsWith("market://details?id="));
		Assert.Equal(money + 1000, Manager().getPlayerManagerData(PlayerColor.GREEN).money);
		Assert.Contains("[Campaigns]", game.Look());
		// A second return does not ask again.
		BackFromBattle(game);
		Assert.DoesNotContain("[Question]", game.Look());

		// Escape leaves the campaign list for the main menu. Like opens a facebook.com address,
		// and FullVersion with Yes adds a third opened address.
		key(game, "escape");
		game.Press("Like");
		Assert.Contains(EngineHost.OpenedUrls, u => u.Contains("facebook.com"));
		game.Press("FullVersion");
		game.Press("Yes");
		Assert.Equal(3, EngineHost.OpenedUrls.Count);
	}

	/// <summary>
	/// Sends a key press through the host's command text, as "key escape".
	/// </summary>
	static void key(Game game, string name) { game.Run("key " + name); }

	[Fact]
	public void EscapeStepsBackToTheMainMenuAndThenQuits() {
		Game game = Host.Start(prefs);
		game.Press("Play");
		game.Press("Campaign1");
		key(game, "escape");
		Assert.Contains("[Campaigns]", game.Look());
		key(game, "escape");
		Assert.Contains("[MainMenu]", game.Look());
		game.Press("Options");
		key(game, "escape");
		Assert.Contains("[MainMenu]", game.Look());
		Assert.False(game.Ended);
		key(game, "escape");
		Assert.True(game.Ended);
	}

	[Fact]
	public void TheAchievementTileOpensOnceTheLastCampaignIsDoneAndNoServiceMeansNoAchievementButtons() {
		Game game = Host.Start(prefs);
		game.Press("Options");
		Assert.DoesNotContain("ViewAchievements", game.Look());
		key(game, "escape");
		game.Press("Play");
		game.Press("AchievementTile");
		Assert.DoesNotContain("[CampaignsAchievement]", game.Look());

		for (int c = 0; c < 3; c++) Manager().setLevelPassed(14, c, 1);
		game = Host.Start(prefs);
		game.Press("Play");
		game.Press("AchievementTile");
		Assert.Contains("[CampaignsAchievement]\n  Text: \"ALL CAMPAIGNS COMPLETED!\"", game.Look());
		key(game, "escape");
		Assert.Contains("[Campaigns]", game.Look());
	}
}
