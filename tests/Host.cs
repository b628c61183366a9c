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
		return new Game(new Game.Options { prefsFile = prefs, startLevel = level, serverUrl = server }, output ?? new StringWriter());
	}

	public static string Look(this Game game) { return game.Look(); }
}
