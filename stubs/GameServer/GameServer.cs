// Stand-in for the game's server, which keeps exported game states for import elsewhere. A plain
// HTTP server on this machine's loopback: a form with action set_dw stores `data` under
// `codedkey`; action get_dw answers the data stored under `codedkey`, or nothing for a key it
// does not hold. States live in memory while it runs.
// Start: dotnet run --project stubs/GameServer -- PORT
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

public class GameServer
{
	readonly HttpListener listener = new HttpListener();
	readonly ConcurrentDictionary<string, string> states = new ConcurrentDictionary<string, string>();

	public string Url { get; private set; }

	public GameServer(int port) {
		Url = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(Url);
	}

	public void Start() {
		listener.Start();
		Task.Run(Serve);
	}

	public void Stop() { listener.Close(); }

	async Task Serve() {
		while (listener.IsListening) {
			HttpListenerContext context;
			try {
				context = await listener.GetContextAsync();
			} catch (Exception) {
				return;
			}
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			var form = System.Web.HttpUtility.ParseQueryString(body);
			string answer = string.Empty;
			string key = form["codedkey"] ?? string.Empty;
			if (form["action"] == "set_dw" && key.Length > 0) {
				states[key] = form["data"] ?? string.Empty;
				answer = "OK";
			} else if (form["action"] == "get_dw") {
				states.TryGetValue(key, out answer);
			} else {
				context.Response.StatusCode = 400;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(answer ?? string.Empty);
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	static void Main(string[] args) {
		int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
		GameServer server = new GameServer(port);
		server.Start();
		Console.WriteLine("Game server stand-in listening on " + server.Url + " (Ctrl+C to stop)");
		System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
	}
}
