/*
 * Runs a GameServer for each test and starts the game with that server's address, then waits up to
 * 5 seconds for the message panel, since the request runs while frames go on. The export code is
 * read back from the panel's message line and typed into a fresh game to check the import.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// Export and import of the game state through the server stand-in, started here on a free port.
public class ExportTests
{
	/// <summary>
	/// Binding to port 0 makes the OS choose a free port; the listener is stopped so GameServer can
	/// take that port.
	/// </summary>
	static int FreePort() {
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>
	/// First throws when there is no message line, so each caller first waits for "[Message]".
	/// </summary>
	static string Message(Game game) {
		return game.Look().Split('\n').First(l => l.StartsWith("  Message:"));
	}

	[Fact]
	public void ExportSendsTheStateAndShowsTheCodeOrTheProblem() {
		GameServer server = new GameServer(FreePort());
		server.Start();
		Game game = Host.Start(Host.NewPrefs(), server: server.Url);
		game.Press("Export");
		Assert.True(game.WaitFor(() => game.Look().Contains("[Message]"), 5));
		// In the dump the message line ends with an escaped newline written as backslash-n, then
		// eight letters from A to Y and the closing quote.
		Assert.Matches("EXPORT SUCCESSFULL!.*\\\\n[A-Y]{8}\"$", Message(game));
		// The server is stopped so the second export fails and shows the problem text.
		server.Stop();

		game.Press("Ok");
		game.Press("Export");
		Assert.True(game.WaitFor(() => game.Look().Contains("[Message]"), 5));
		Assert.Contains("THERE ARE PROBLEMS EXPORTING THE GAME STATE", Message(game));
	}

	[Fact]
	public void ImportOnAFreshInstallBringsTheExportedStateBack() {
		GameServer server = new GameServer(FreePort());
		server.Start();
		Game game = Host.Start(Host.NewPrefs(), server: server.Url);
		GameManager gm = GameManager.findGameManager();
		gm.setLevelPassed(0, 0, 3);
		gm.setLevelPassed(1, 0, 2);
		PlayerManagerData green = gm.getPlayerManagerData(PlayerColor.GREEN);
		green.spendMoneyOnUpgrade(TechnologyType.WEHICLES);
		green.spendMoneyOnItem(TechnologyType.FOG, 30);
		game.Press("Export");
		Assert.True(game.WaitFor(() => game.Look().Contains("[Message]"), 5));
		// The line ends with the eight code letters and a quote, so Substring(Length - 9, 8) takes
		// exactly the letters.
		string code = Message(game).Substring(Message(game).Length - 9, 8);

		// A new prefs file acts as a fresh install on the same server.
		game = Host.Start(Host.NewPrefs(), server: server.Url);
		game.Press("Options");
		game.Press("Import");
		// The code is typed in lowercase, and the field shows it in uppercase.
		game.Run("type " + code.ToLowerInvariant());
		Assert.Contains("field CodeField \"" + code + "\"", game.Look());
		game.Press("Confirm");
		Assert.True(game.WaitFor(() => game.Look().Contains("[Message]"), 5));
		Assert.Contains("IMPORT SUCCESSFULL!", Message(game));
		gm = GameManager.findGameManager();
		// 3 + 2 stars from the two exported levels.
		Assert.Equal(5, gm.getPlayerStars());
		Assert.True(gm.isLevelActive(2, 0));
		green = gm.getPlayerManagerData(PlayerColor.GREEN);
		// The 60 is the WEHICLES upgrade to level 2 (2 × 30), and the 30 is the FOG item price.
		Assert.Equal(200 - 60 - 30, green.money);
		Assert.Equal(new[] { 2, 3, 2, 2 }, green.specialTechnologyCounters);
		Assert.Equal(2f, green.technologyLevels.getTechnologyLevel(TechnologyType.WEHICLES));
		game.Press("Ok");
		game.Press("Play");
		Assert.Contains("Stars: \"5 / 45\"", game.Look());

		game.Press("Options");
		game.Press("Import");
		// A code the server does not know leaves the state unloaded.
		game.Run("type NOSUCHKEY");
		game.Press("Confirm");
		Assert.True(game.WaitFor(() => game.Look().Contains("[Message]"), 5));
		Assert.Contains("GAME STATE NOT LOADED!", Message(game));
		server.Stop();
	}
}
