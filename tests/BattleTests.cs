/*
 * Each test starts the game anew at Level2 through Host.Start, drives it with clicks, drags,
 * button presses and waits measured in game seconds, then checks the outcome in two ways: as lines
 * of the text dump Look returns, and through unit components found by their object names.
 * Host.WaitFor runs frames only until its condition holds, so a time bound such as 23 or 90
 * seconds is an upper limit, not a fixed delay. Tests that step on from one state to the next keep
 * the same Game, and each assertion depends on the commands before it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The battle's jobs, from the host's commands on the second level of the first campaign.
public class BattleTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own prefs path, and NewPrefs
	/// deletes the temp file so the game starts with no saved keys.
	/// </summary>
	readonly string prefs = Host.NewPrefs();
	/// <summary>
	/// Level2 is one past the first level index of campaign 0, which the won-level test below reads
	/// back as level number 2 of 15.
	/// </summary>
	static readonly int Level2 = Game.FirstLevelIndex(0) + 1;
	/// <summary>
	/// A screen point that the tests drag tanks to for an attack on the red base; the path it gives
	/// ends near map point (0.x, 13.x), as the first test checks.
	/// </summary>
	static readonly Vector2 NearRedBase = new Vector2(490, 480);

	/// <summary>
	/// Gives null when the unit has no drawn path, because FirstOrDefault finds no matching line.
	/// </summary>
	static string PathOf(Game game, string unit) {
		return game.Look().Split('\n').FirstOrDefault(l => l.StartsWith("  path of " + unit + ":"));
	}

	[Fact]
	public void PlanningShowsTheCardAndDrawsAndReplacesPathsOfOwnMovingUnitsOnly() {
		Game game = Host.Start(prefs, level: Level2);
		game.Click(Host.At("GreenTank"));
		Assert.Contains("[UnitInfo(Clone)]\n  Infantry: \"5\"\n  Vehicles: \"6\"\n  Planes: \"0\"\n  Buildings: \"8\"", game.Look());
		game.Wait(5.6f);
		Assert.DoesNotContain("[UnitInfo(Clone)]", game.Look());
		game.Drag(new Vector2(200, 300), new Vector2(300, 400));
		Assert.False(Host.Unit("GreenTank").hasReadyToGoPath());

		game.Drag("GreenTank", NearRedBase);
		Assert.True(Host.Unit("GreenTank").hasReadyToGoPath());
		string first = PathOf(game, "GreenTank");
		Assert.Matches(@"from \(3\.0, -1\.0\) to \(0\.\d, 13\.\d\)", first);
		game.Drag("GreenTank", new Vector2(800, 300));
		Assert.NotEqual(first, PathOf(game, "GreenTank"));
		// A second drag from the same tank replaces its path, so there is still just one path
		// line.
		Assert.Single(game.Look().Split('\n'), l => l.StartsWith("  path of"));

		// Three drags follow: one from empty ground, one from an enemy tank and one from the own
		// base; the count of path lines stays at one and the base gets no path.
		game.Drag(new Vector2(200, 300), new Vector2(300, 400));
		game.Drag("RedTank", new Vector2(480, 200));
		game.Drag("GreenBase", new Vector2(480, 200));
		Assert.Single(game.Look().Split('\n'), l => l.StartsWith("  path of"));
		Assert.False(Host.Unit("GreenBase").hasReadyToGoPath());
	}

	[Fact]
	public void GoMovesUnitsAlongTheirPathsAndTheAIAttacksAndCallsReinforcements() {
		Game game = Host.Start(prefs, level: Level2);
		game.Drag("GreenInfantry", new Vector2(250, 300));
		// This is the number of points on the infantry's path line before GO; it is compared with
		// the line two seconds into the move.
		int points = Host.Unit("GreenInfantry").GetComponentsInChildren<UnitBezierPath>()[0].lineRenderer.points.Count;
		game.Press("GO");
		Assert.Contains("[RestartPanel]", game.Look());
		game.Wait(2);
		MapUnitGroup infantry = Host.Unit("GreenInfantry");
		Assert.True(infantry.isMoving());
		// After 2 seconds the infantry must be between 1.5 and 2.5 map units from (-3, 0, -1).
		Assert.InRange(Vector3.Distance(infantry.transform.position, new Vector3(-3, 0, -1)), 1.5f, 2.5f);
		// The remaining path line has fewer points than at the start, so the line shrinks as the
		// unit covers it.
		Assert.True(Host.Engine().getNormalPlayerManager().GetComponentsInChildren<UnitBezierPath>()[0].lineRenderer.points.Count < points);

		AIMapUnitGroup[] ai = Host.Engine().getAIPlayerManager().GetComponentsInChildren<AIMapUnitGroup>();
		// Exactly one AI group holds back as defender, and the single other group is already
		// moving.
		Assert.Single(ai, u => u.isDefender());
		Assert.True(ai.Single(u => !u.isDefender()).isMoving());
		Assert.True(game.WaitFor(() => GameObject.Find("RedTankReinforcement(Clone)") != null, 23));
		Assert.True(game.WaitFor(() => Host.Unit("RedTankReinforcement(Clone)").isMoving(), 1));
	}

	/// <summary>
	/// Projects a point on the ground plane (y = 0) to the screen. Inside this class the name hides
	/// UnityEngine.Screen.
	/// </summary>
	static Vector2 Screen(float x, float z) { return Host.At(new Vector3(x, 0, z)); }

	[Fact]
	public void UnitsInRangeFireHurtLoseGunsAndDieAndTheKillersArePaid() {
		Game game = Host.Start(prefs, level: Level2);
		game.Drag("GreenTank", Screen(2, 8));
		game.Drag("GreenTank2", Screen(3, 8));
		game.Drag("GreenInfantry", Screen(-3, 9));
		game.Press("GO");
		MapUnitGroup redTank = Host.Unit("RedTank"), redInfantry = Host.Unit("RedInfantry");
		Assert.True(game.WaitFor(() => redTank.isEnergyShown(), 15));
		Assert.Contains("[HealthBar(Clone)]", game.Look());

		int money = Host.Engine().getNormalPlayerManager().getMoney();
		Assert.True(game.WaitFor(() => redTank.isDestroyed(), 30));
		// The pay is exactly the killed unit's money value, and the float text that follows shows
		// "+$60" for the red tank.
		Assert.Equal(money + redTank.getUnitMoneyValue(), Host.Engine().getNormalPlayerManager().getMoney());
		Assert.Contains("Amount: \"+$60\"", game.Look());
		// The camera must move within three frames of the kill, which the test treats as the
		// shake.
		Vector3 rest = Camera.mainCamera.transform.position;
		game.Frames(3);
		Assert.NotEqual(rest, Camera.mainCamera.transform.position);
		game.Wait(0.5f);
		Assert.NotEmpty(Object.FindObjectsOfType(typeof(DestructedHull)));
		game.Wait(2);
		// The wreck is there after half a second, and the tank's own object is gone 2 seconds
		// later.
		Assert.Null(GameObject.Find("RedTank"));
		Assert.True(game.WaitFor(() => redInfantry.manpower < 3, 30));
		// Losing men must also lower the energy, here below two thirds of 10, about 6.67.
		Assert.True(redInfantry.getCurrentEnergy() < 10 * 2f / 3f);
	}

	[Fact]
	public void AUnitBlockedByAFriendWaitsAndGoesOnWhenTheWayIsFree() {
		Game game = Host.Start(prefs, level: Level2);
		game.Press("GO");
		game.Drag("GreenTank2", Screen(-2, 0));
		MapUnitGroup tank2 = Host.Unit("GreenTank2");
		Assert.True(game.WaitFor(() => tank2.isBlocked(), 5));
		Assert.False(tank2.isMoving());
		game.Wait(1);
		Assert.True(tank2.isBlocked());
		game.Drag("GreenTank", Screen(3, 5));
		Assert.True(game.WaitFor(() => tank2.isMoving(), 5));
	}

	[Fact]
	public void DestroyingTheEnemyBaseWinsStarsMoneyAndTheNextLevel() {
		Game game = Host.Start(prefs, level: Level2);
		game.Drag("GreenTank", NearRedBase);
		game.Drag("GreenTank2", NearRedBase + new Vector2(20, 0));
		game.Press("GO");
		// Both tanks attack the red base; the win may take up to 90 seconds.
		Assert.True(game.WaitFor(() => game.Look().Contains("[LevelWon]"), 90));
		GameManager gm = GameManager.findGameManager();
		// Winning level index 1 unlocks index 2 of campaign 0.
		Assert.True(gm.isLevelActive(2, 0));
		// After 1.1 seconds the number of active star panels must equal the stars stored for the
		// level.
		game.Wait(1.1f);
		Assert.Equal(gm.getStarsForLevel(1, 0), Host.Engine().guiController.wonPanel.starsPanels.Count(p => p.gameObject.active));
		string look = game.Look();
		Assert.Contains("LevelNumber: \"2/15\"", look);
		Assert.Contains("CampaignName(Clone): \"CAMPAIGN 1\"", look);
		Assert.Equal(gm.getStarsForLevel(1, 0), look.Split('\n').Count(l => l.StartsWith("[Star")));
		// The money in the engine matches the green data held by GameManager, so the reward has
		// been stored.
		Assert.Equal(gm.getPlayerManagerData(PlayerColor.GREEN).money, Host.Engine().getNormalPlayerManager().getMoney());

		game.Press("NextLevel");
		game.Wait(0.6f);
		Assert.Equal(3, Host.Engine().currentLevelNumber);

		// Level index 14 of campaign 0 is the last one. Going on from it opens the menu and makes
		// campaign 1 the current one.
		game = Host.Start(prefs, level: Game.FirstLevelIndex(0) + 14);
		Host.Engine().hideEndAndLoadNextLevel();
		game.Wait(0.6f);
		Assert.NotNull(GameObject.Find("Menu"));
		Assert.Equal(1, GameManager.findGameManager().getCurrentCampaignId());
	}

	[Fact]
	public void LosingTheBaseShowsTheLostPanelAndRestartBringsAFreshField() {
		Game game = Host.Start(prefs, level: Level2);
		foreach (string unit in new[] { "GreenTank", "GreenTank2", "GreenInfantry" }) game.Drag(unit, Screen(-7, -4));
		game.Press("GO");
		Assert.True(game.WaitFor(() => game.Look().Contains("[LevelLost]"), 150));
		GameObject oldField = Host.Engine().sceneObject;
		game.Press("TryAgain");
		game.Frames(1);
		// The field is checked with == instead of Assert.Null, which would test only the C#
		// reference, so the check goes by the engine's own equality for a destroyed object.
		Assert.True(oldField == null);
		Assert.Empty(Object.FindObjectsOfType(typeof(DestructedHull)));
		Assert.Empty(Object.FindObjectsOfType(typeof(Projectile)));
		string look = game.Look();
		Assert.Contains("[GoPanel]", look);
		Assert.DoesNotContain("[LevelLost]", look);
		// After TryAgain the units are back at their start spots and the base is at full energy,
		// 40 of 40. WEHICLE is spelled as the dump writes it.
		Assert.Contains("WEHICLE GreenTank at (3.0, -1.0)", look);
		Assert.Matches(@"BUILDING GreenBase at \(0\.0, -4\.0\) screen \(\d+, \d+\) energy 40\.0/40\.0", look);

		game.Drag("GreenTank", NearRedBase);
		game.Press("GO");
		game.Wait(1);
		Assert.True(Host.Unit("GreenTank").isMoving());
		// Leaving through the options during a running battle must still reach the menu.
		game.Press("OptionsButton");
		game.Wait(1);
		game.Press("LevelSelection");
		game.Wait(1);
		Assert.NotNull(GameObject.Find("Menu"));
	}

	[Fact]
	public void TheIntroPlaysByItselfShowsTitleAndTapPromptAndAClickLoadsTheFirstLevelOnce() {
		Game game = Host.Start(prefs, level: Game.IntroIndex(0));
		Assert.True(Host.Engine().isBattleStarted());
		game.Wait(5.5f);
		Assert.DoesNotContain("[CampaignTitle]", game.Look());
		game.Wait(1);
		Assert.Contains("[CampaignTitle]\n  Text: \"CAMPAIGN 1\"", game.Look());
		game.Wait(9);
		Assert.Contains("[TapToContinue]", game.Look());

		game.Click(new Vector2(100, 100));
		// The second click must not start a second load: after another second the same engine,
		// level 1, is still in place.
		game.Click(new Vector2(100, 100));
		game.Wait(0.6f);
		GameEngine level = Host.Engine();
		Assert.False(level.isIntro);
		Assert.Equal(1, level.currentLevelNumber);
		game.Wait(1);
		Assert.Same(level, Host.Engine());
	}
}
