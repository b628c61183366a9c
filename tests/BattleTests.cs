using System.Linq;
using UnityEngine;
using Xunit;

// The battle's jobs, from the host's commands on the second level of the first campaign.
public class BattleTests
{
	readonly string prefs = Host.NewPrefs();
	static readonly int Level2 = Game.FirstLevelIndex(0) + 1;
	static readonly Vector2 NearRedBase = new Vector2(490, 480);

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

		game.Drag("GreenTank", NearRedBase);
		Assert.True(Host.Unit("GreenTank").hasReadyToGoPath());
		string first = PathOf(game, "GreenTank");
		Assert.Matches(@"from \(3\.0, -1\.0\) to \(0\.\d, 13\.\d\)", first);
		game.Drag("GreenTank", new Vector2(800, 300));
		Assert.NotEqual(first, PathOf(game, "GreenTank"));
		Assert.Single(game.Look().Split('\n'), l => l.StartsWith("  path of"));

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
		int points = Host.Unit("GreenInfantry").GetComponentsInChildren<UnitBezierPath>()[0].lineRenderer.points.Count;
		game.Press("GO");
		Assert.Contains("[RestartPanel]", game.Look());
		game.Wait(2);
		MapUnitGroup infantry = Host.Unit("GreenInfantry");
		Assert.True(infantry.isMoving());
		Assert.InRange(Vector3.Distance(infantry.transform.position, new Vector3(-3, 0, -1)), 1.5f, 2.5f);
		Assert.True(Host.Engine().getNormalPlayerManager().GetComponentsInChildren<UnitBezierPath>()[0].lineRenderer.points.Count < points);

		AIMapUnitGroup[] ai = Host.Engine().getAIPlayerManager().GetComponentsInChildren<AIMapUnitGroup>();
		Assert.Single(ai, u => u.isDefender());
		Assert.True(ai.Single(u => !u.isDefender()).isMoving());
		Assert.True(game.WaitFor(() => GameObject.Find("RedTankReinforcement(Clone)") != null, 23));
		Assert.True(game.WaitFor(() => Host.Unit("RedTankReinforcement(Clone)").isMoving(), 1));
	}
}
