using System.IO;
using UnityEngine;

/// <summary>Starts the game through the host, on a prefs file of the test's own.</summary>
static class Host
{
	public static string NewPrefs() {
		string f = Path.GetTempFileName();
		File.Delete(f);
		return f;
	}

	public static Game Start(string prefs, StringWriter output = null, int level = 0, string server = null) {
		EngineHost.Seed(7);
		return new Game(new Game.Options { prefsFile = prefs, startLevel = level, serverUrl = server }, output ?? new StringWriter());
	}

	public static GameEngine Engine() { return GameObject.Find("GameEngine").GetComponent<GameEngine>(); }

	public static MapUnitGroup Unit(string name) { return GameObject.Find(name).GetComponent<MapUnitGroup>(); }

	/// <summary>Where a unit is on the screen.</summary>
	public static Vector2 At(string unitName) { return At(GameObject.Find(unitName).transform.position); }

	/// <summary>Where a point of the map is on the screen.</summary>
	public static Vector2 At(Vector3 world) { return Camera.mainCamera.WorldToScreenPoint(world); }

	public static void Drag(this Game game, string unitName, Vector2 to) { game.Drag(At(unitName), to); }

	/// <summary>Runs frames until the condition holds or the time is up.</summary>
	public static bool WaitFor(this Game game, System.Func<bool> condition, float seconds) {
		for (float t = 0; t < seconds && !condition(); t += Game.FrameTime) game.Frames(1);
		return condition();
	}
}
