/*
 * Each test starts the second level with a prefs store, presses named buttons and reads the screen
 * text from Look(), then asserts on labels, money, item counts and unit state. xUnit creates a new
 * class instance for every test, so each test gets its own prefs. A second Host.Start with the
 * same prefs inside one test shows what is remembered between battles. Private fields the tests
 * depend on are read by reflection, so renaming one makes GetField return null and the test
 * throws.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The battle's screens: shop, special items, options and pause, tutorial, camera tilt.
public class ScreensTests
{
	readonly string prefs = Host.NewPrefs();
	static readonly int Level2 = Game.FirstLevelIndex(0) + 1;

	/// <summary>
	/// Reads the green player's money from GameManager's player data, not from the engine's player
	/// manager used elsewhere.
	/// </summary>
	static int Money() { return GameManager.findGameManager().getPlayerManagerData(PlayerColor.GREEN).money; }

	static bool Slowed(MapUnitGroup u) {
		return (bool)typeof(MapUnitGroup).GetField("slowingDown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(u);
	}

	[Fact]
	public void TheShopUpgradesAndSellsForMoneyRememberedAndOffersMoreMoneyWhenShort() {
		Game game = Host.Start(prefs, level: Level2);
		game.Press("ShopButton");
		string look = game.Look();
		// The shop opens with $200, and the infantry upgrade costs $60.
		Assert.Contains("ShopMoney: \"MONEY: $200\"", look);
		Assert.Contains("InfantryLevel: \"LEVEL 1\"\n  InfantryPrice: \"UPGRADE: $60\"", look);
		Assert.DoesNotContain("MineCount", look);
		game.Press("UpgradeInfantry");
		game.Press("EquipmentTab");
		game.Press("BuyMine");
		look = game.Look();
		// $200 minus the $60 upgrade minus the mine leaves $120, so the mine costs $20.
		Assert.Contains("ShopMoney: \"MONEY: $120\"", look);
		Assert.Contains("MineCount: \"3\"", look);
		Assert.DoesNotContain("InfantryLevel", look);

		// Restarting with the same prefs shows that both the money and the infantry level are
		// stored, and the next infantry upgrade costs $90.
		game = Host.Start(prefs, level: Level2);
		game.Press("ShopButton");
		look = game.Look();
		Assert.Contains("ShopMoney: \"MONEY: $120\"", look);
		Assert.Contains("InfantryLevel: \"LEVEL 2\"\n  InfantryPrice: \"UPGRADE: $90\"", look);
		// The first vehicle upgrade takes the $120 down to $60; the second one cannot be paid, so
		// the money offer appears instead.
		game.Press("UpgradeWehicles");
		game.Press("UpgradeWehicles");
		Assert.Contains("DO YOU WANT TO GET MORE MONEY?", game.Look());
		Assert.Equal(60, Money());
		game.Press("Yes");
		Assert.Matches(@"WOULD YOU LIKE TO RATE 5 .+ TO EARN \$1000\?", game.Look());
		game.Press("Yes");
		Assert.Contains(EngineHost.OpenedUrls, u => u.StartsWith("market://details?id="));
		game.Wait(1.1f);
		// After accepting the rating offer, which opens a market URL, the money becomes 60 + 1000
		// after about a second.
		Assert.Equal(1060, Host.Engine().getNormalPlayerManager().getMoney());

		game.Press("GetForFree");
		game.Wait(2.1f);
		Assert.Contains("OFFER COMPLETED.", game.Look());
	}

	[Fact]
	public void SpyCostsAHundredAndInAppPurchasesNeverGoThrough() {
		Game game = Host.Start(prefs, level: Level2);
		game.Press("ShopButton");
		game.Press("SpyTab");
		// The spy costs $100, leaving $100.
		Assert.Contains("IT COSTS $100, ARE YOU SURE", game.Look());
		game.Press("Yes");
		string look = game.Look();
		Assert.Contains("YourInfantry: \"LEVEL 1\"\n  EnemyInfantry: \"LEVEL 1\"", look);
		Assert.Contains("ShopMoney: \"MONEY: $100\"", look);
		// The two passes leave the tab and come back to get the prompt again: the first pays the
		// remaining $100, and the second finds $0 and gets the money offer.
		for (int i = 0; i < 2; i++) {
			game.Press("TechnologiesTab");
			game.Press("SpyTab");
			game.Press("Yes");
		}
		Assert.Contains("DO YOU WANT TO GET MORE MONEY?", game.Look());
		game.Press("No");

		game.Press("InAppsTab");
		Assert.Contains("SORRY, IAPS ARE NOT INITIALIZED YET", game.Look());
		game.Press("Purchase1");
		GameEngine engine = Host.Engine();
		// Calls the purchase directly with the engine's own callbacks; it reports connection
		// problems and the money stays at 0.
		engine.performInAppBuy(0, engine.inAppSuccess, engine.inAppFailure);
		Assert.Contains("SORRY, THERE ARE SOME CONNECTION PROBLEMS", game.Look());
		Assert.Equal(0, engine.getNormalPlayerManager().getMoney());
	}

	[Fact]
	public void ClosingTheShopUpdatesTheItemButtonsAndReturnsToTheEndPanel() {
		Game game = Host.Start(prefs, level: Level2);
		game.Press("ShopButton");
		game.Press("EquipmentTab");
		game.Press("BuyFog");
		// The shop shows a count of 2 after the purchase, while the battle's item button shows 3
		// only once the shop is closed.
		Assert.Contains("FOGCount: \"2\"", game.Look());
		game.Press("CloseShop");
		Assert.Contains("FOGCount: \"3\"", game.Look());

		Host.Engine().handlePlayerLost();
		game.Press("LostShop");
		// A shop opened from the lost panel hides that panel, and closing the shop brings it back.
		Assert.DoesNotContain("[LevelLost]", game.Look());
		game.Press("CloseShop");
		Assert.Contains("[LevelLost]", game.Look());
	}

	[Fact]
	public void AMineIsLaidBlinksAndBlowsUnderAnEnemyAndCountsAreKept() {
		Game game = Host.Start(prefs, level: Level2);
		game.Drop("mine", Host.At(new Vector3(1.5f, 0, 4)));
		GameObject mine = GameObject.Find("Mine(Clone)");
		// One decimal place of precision, because the drop goes through a screen point from
		// Host.At.
		Assert.Equal(1.5f, mine.transform.position.x, 1);
		MineAnimator blink = mine.GetComponentsInChildren<MineAnimator>()[0];
		bool first = blink.minesRenderers[0].enabled;
		game.Wait(0.5f);
		// The blinking toggles the first renderer within half a second.
		Assert.NotEqual(first, blink.minesRenderers[0].enabled);
		Assert.Contains("MINECount: \"1\"", game.Look());
		// The mine count is also kept in PlayerPrefs under this key.
		Assert.Equal(1, PlayerPrefs.GetInt("DW_COUNTER|0|GREEN", 0));

		game.Run("drop fog 10 635");
		// This drop lowers the fog count from 3 to 2, yet no fog object exists afterwards.
		Assert.Contains("FOGCount: \"2\"", game.Look());
		Assert.Null(GameObject.Find("Fog(Clone)"));

		game.Run("drop mine 480 300");
		// The second mine uses the last one, and the icon is disabled at a count of 0.
		Assert.Contains("button MINEIcon (disabled)\n  MINECount: \"0\"", game.Look());
		game.Press("GO");
		MapUnitGroup redTank = Host.Unit("RedTank");
		Assert.True(game.WaitFor(() => redTank.getCurrentEnergy() < 30, 15));
		game.Wait(2.1f);
		// A destroyed Unity object compares equal to null, so this checks that the mine blew up
		// after the red tank was hurt.
		Assert.True(mine == null);
	}

	[Fact]
	public void FogSlowsTheUnitsInItStopsTheirAttacksAndLifts() {
		Game game = Host.Start(prefs, level: Level2);
		game.Press("GO");
		MapUnitGroup tank = Host.Unit("GreenTank");
		game.Drag(Host.At(tank.transform.position), Host.At(new Vector3(-8, 0, -3)));
		game.Drop("fog", Host.At(tank.transform.position));
		Assert.NotNull(GameObject.Find("Fog(Clone)"));
		// Slowed reads the private slowingDown flag; it has to turn on within a second of the fog
		// drop.
		Assert.True(game.WaitFor(() => Slowed(tank), 1));
		Vector3 p = tank.transform.position;
		game.Wait(1);
		// While slowed, the tank still moves between 0.1 and 1.0 units in one second.
		Assert.InRange(Vector3.Distance(p, tank.transform.position), 0.1f, 1.0f);
		Assert.False(tank.checkAttackStart(Host.Unit("RedTank")));
		// The fog object must go away within 8 seconds, and the slowdown ends with it.
		Assert.True(game.WaitFor(() => GameObject.Find("Fog(Clone)") == null, 8));
		Assert.False(Slowed(tank));
	}

	[Fact]
	public void AnAirRaidHurtsWhatItHitsAndHealthHealsOwnUnitsWithTheirGuns() {
		Game game = Host.Start(prefs, level: Level2);
		GameManager.findGameManager().getPlayerManagerData(PlayerColor.GREEN).technologyLevels.setTechnologyCounters(new[] { 1, 1, 10, 1, 1, 1, 1, 1 });
		game.Press("GO");
		MapUnitGroup red = Host.Unit("RedTank");
		Vector2 at = Host.At(red.transform.position);
		game.Drop("bombs", at);
		Assert.True(game.WaitFor(() => red.getCurrentEnergy() < 30, 3));
		Assert.Contains("BOMBSCount: \"1\"", game.Look());

		MapUnitGroup infantry = Host.Unit("GreenInfantry");
		infantry.forceModelVisible();
		game.Frames(1);
		// Five damage leaves two working guns on the model.
		infantry.hurtBy(5, null);
		ModelHandler model = infantry.GetComponentsInChildren<ModelHandler>()[0];
		Assert.Equal(2, model.guns.Count(g => !g.isDestroyed()));
		at = Host.At(infantry.transform.position);
		game.Drop("health", at);
		// Health brings the infantry's energy to 10 and its guns back to three; later counts also
		// skip null entries in the guns list.
		Assert.Equal(10f, infantry.getCurrentEnergy());
		Assert.Equal(3, model.guns.Count(g => g != null && !g.isDestroyed()));
		Assert.NotNull(GameObject.Find("HealthEffect(Clone)"));
		Assert.Contains("HEALTCount: \"1\"", game.Look());
		infantry.hurtBy(5, null);
		Assert.Equal(2, model.guns.Count(g => g != null && !g.isDestroyed()));

		Host.Engine().handlePlayerLost();
		game.Press("LostShop");
		game.Press("EquipmentTab");
		// After a loss, the shop's equipment tab reports the bomb damage.
		Assert.Contains("BombsInfo: \"DAMAGE 6 X 26 HP\"", game.Look());
	}

	[Fact]
	public void OptionsPauseTheBattleAndEscapeResumesIt() {
		Game game = Host.Start(prefs, level: Level2);
		game.Drag("GreenTank", new Vector2(490, 480));
		game.Press("GO");
		game.Press("OptionsButton");
		Assert.Contains("[Options]\n  radio MusicOn True\n  radio MusicOff False\n  radio SoundOn True", game.Look());
		game.Wait(0.6f);
		// Half a second after opening Options, time is stopped, so the tank keeps its position for
		// the next second.
		Assert.Equal(0f, Time.timeScale);
		Vector3 p = Host.Unit("GreenTank").transform.position;
		game.Wait(1);
		Assert.Equal(p, Host.Unit("GreenTank").transform.position);
		game.Press("MusicOff");
		Assert.False(GameManager.findGameManager().audio.isPlaying);
		game.Run("key escape");
		// Escape closes Options and restores normal time at once, while Resume is checked after a
		// 0.6-second wait.
		Assert.Equal(1f, Time.timeScale);
		Assert.DoesNotContain("[Options]", game.Look());
		game.Wait(0.5f);
		Assert.NotEqual(p, Host.Unit("GreenTank").transform.position);
		game.Press("OptionsButton");
		game.Press("Resume");
		game.Wait(0.6f);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void TheTutorialPagesShowOverTheBattleWithItsButtonsHidden() {
		Game game = Host.Start(prefs, level: Level2);
		game.Press("OptionsButton");
		game.Wait(0.6f);
		game.Press("Tutorial");
		string look = game.Look();
		Assert.Contains("[TutorialPage1]", look);
		// Tutorial pages replace both the in-game buttons and the Options panel.
		Assert.DoesNotContain("[InGameButtons]", look);
		Assert.DoesNotContain("[Options]", look);
		game.Press("Next");
		Assert.Contains("[TutorialPage2]", game.Look());
		game.Press("Previous");
		Assert.Contains("[TutorialPage1]", game.Look());
		game.Press("TutorialBack");
		look = game.Look();
		Assert.DoesNotContain("[TutorialPage", look);
		Assert.Contains("[InGameButtons]", look);
		// Leaving the tutorial restores the buttons and normal time.
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void HoldingAnArrowTiltsTheCameraWithinItsLimitsAndStopsAShake() {
		Game game = Host.Start(prefs, level: Level2);
		Transform container = Camera.mainCamera.transform.parent;
		Transform icon = Host.Unit("GreenTank").transform.FindChild("TankIconGREEN(Clone)");
		Vector3 iconAt = icon.position;
		game.Run("hold up 0.5");
		// Euler angles run from 0 to 360, so 359 is one degree of upward tilt, not a large
		// downward one.
		Assert.Equal(359f, container.rotation.eulerAngles.x, 1);
		game.Run("hold down 0.3");
		Assert.InRange(container.rotation.eulerAngles.x, 334f, 338f);
		Assert.NotEqual(iconAt, icon.position);
		float tilt = container.rotation.eulerAngles.x;
		game.Wait(1);
		// The tilt holds its value once the key is released.
		Assert.Equal(tilt, container.rotation.eulerAngles.x, 2);
		game.Run("hold down 2");
		// A long downward hold stops at 320, which is 40 degrees below level.
		Assert.Equal(320f, container.rotation.eulerAngles.x, 1);

		CameraHandler shake = Camera.mainCamera.GetComponent<CameraHandler>();
		Vector3 rest = Camera.mainCamera.transform.position;
		shake.playShock();
		game.Frames(2);
		Assert.NotEqual(rest, Camera.mainCamera.transform.position);
		game.Run("hold up 0.1");
		// The test reads the private currentState field: an arrow hold during a shake leaves the
		// camera in FIXED state.
		Assert.Equal(CameraHandler.CameraState.FIXED, (CameraHandler.CameraState)typeof(CameraHandler).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(shake));
	}
}
