using System;
using System.IO;

/// <summary>
/// The start: builds the game's scenes on the engine stand-in and feeds them a player's typed
/// commands, one a line, from standard input.
/// Options: --prefs FILE, --server URL, --free, --level INDEX (start on a build index).
/// </summary>
static class Program
{
	static int Main(string[] args) {
		Game.Options options = new Game.Options();
		for (int i = 0; i < args.Length; i++) {
			switch (args[i]) {
			case "--prefs": options.prefsFile = args[++i]; break;
			case "--server": options.serverUrl = args[++i]; break;
			case "--free": options.free = true; break;
			case "--level": options.startLevel = int.Parse(args[++i]); break;
			default:
				Console.Error.WriteLine("unknown option " + args[i]);
				return 2;
			}
		}
		Game game = new Game(options, Console.Out);
		string line;
		while (!game.Ended && (line = Console.ReadLine()) != null) {
			game.Run(line);
		}
		return 0;
	}
}
