/*
 * Drives the game without a real engine loop. The constructor resets EngineHost, makes the
 * persistent prefab root and the GameManager prefab, registers BuildScene for later scene loads,
 * builds the start scene and runs two frames. Run parses one text command and calls an input
 * method, and each input method advances frames so its effect takes hold. Look walks every shown
 * panel, then appends the battle units. Scene indices are laid out as 0 for the menu, then for
 * each campaign an intro followed by 15 levels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using static Build;

/// <summary>
/// Does Unity's part for the scripts: builds the scenes, runs frames of 1/30 s on a 960x640 screen
/// and turns typed commands into input.
/// </summary>
public class Game
{
	public class Options
	{
		public string prefsFile = "game.prefs.json";
		public string serverUrl;
		public bool free;
		public int startLevel = 0;
	}

	/// <summary>
	/// Wait converts seconds to frames by rounding: 1 second is 30 frames, and anything that rounds
	/// to 0 still runs 1 frame.
	/// </summary>
	public const float FrameTime = 1f / 30f;
	/// <summary>
	/// Each campaign takes LevelsInCampaign + 1 = 16 scene indices, one for the intro and fifteen
	/// for the levels.
	/// </summary>
	public const int Campaigns = 3, LevelsInCampaign = 15;

	readonly Options options;
	readonly TextWriter output;
	public readonly GameObject prefabs;
	public readonly GameObject gameManagerPrefab;
	public bool Ended { get; private set; }

	public Game(Options options, TextWriter output) {
		this.options = options;
		this.output = output;
		// Reset comes first so nothing from a previous Game remains. Prefabs must exist before
		// GameManagerPrefab, which parents under it.
		EngineHost.Reset();
		EngineHost.Log = line => output.WriteLine(line);
		EngineHost.SetScreen(960, 640);
		EngineHost.SetPrefsFile(options.prefsFile);
		prefabs = Obj("Prefabs", null);
		prefabs.SetActive(false);
		UnityEngine.Object.DontDestroyOnLoad(prefabs);
		gameManagerPrefab = GameManagerPrefab();
		// Registered before the first build, so later scene loads go through the same BuildScene.
		EngineHost.SceneBuilder = BuildScene;
		BuildScene(options.startLevel);
		Frames(2);
	}

	/// <summary>
	/// The intro index is 1, 17 and 33 for campaigns 0, 1 and 2, and the first level follows at 2,
	/// 18 and 34.
	/// </summary>
	public static int IntroIndex(int campaign) { return 1 + campaign * (LevelsInCampaign + 1); }
	public static int FirstLevelIndex(int campaign) { return IntroIndex(campaign) + 1; }

	void BuildScene(int index) {
		if (index == 0) {
			MenuScene.Create(gameManagerPrefab, prefabs);
			return;
		}
		// This inverts IntroIndex. Index 17 gives campaign 1 and slot 0 (its intro), and index 18
		// gives campaign 1 and slot 1.
		int campaign = (index - 1) / (LevelsInCampaign + 1);
		int slot = (index - 1) % (LevelsInCampaign + 1);
		BattleScene.Create(this, campaign, slot);
	}

	/// <summary>
	/// Built under the inactive prefabs root, so it serves only as a prefab. Banner and
	/// interstitial adverts are switched on only with the free option.
	/// </summary>
	GameObject GameManagerPrefab() {
		GameObject go = Obj("GameManagerPrefab", prefabs.transform);
		AudioSource music = go.AddComponent<AudioSource>();
		music.volume = 0.8f;
		GameManager gm = go.AddComponent<GameManager>();
		go.AddComponent<TapjoyManager>();
		gm.clickSource = Add<AudioSource>("ClickSound", go.transform);
		gm.clickClip = new AudioClip("click");
		gm.wonClip = new AudioClip("won");
		gm.healthSound = new AudioClip("health");
		gm.playerMaterials = new[] { new Material("green player") { color = Rgb(0.2f, 0.7f, 0.2f) }, new Material("red player") { color = Rgb(0.8f, 0.2f, 0.2f) } };
		gm.firstLevelForCampaign = new int[Campaigns];
		gm.introForCampaign = new int[Campaigns];
		for (int i = 0; i < Campaigns; i++) {
			gm.firstLevelForCampaign[i] = FirstLevelIndex(i);
			gm.introForCampaign[i] = IntroIndex(i);
		}
		gm.selectCampaignLevelNumber = 0;
		if (options.serverUrl != null) gm.serverUrl = options.serverUrl;
		if (options.free) {
			gm.freeVersion = 1;
			gm.hasBannerAdvert = true;
			gm.hasIntersistialAdvert = true;
		}
		gm.chartboostPrefabAndroid = Obj("ChartBoostPrefab", prefabs.transform);
		gm.mopubPrefabAndroid = Obj("MoPubPrefab", prefabs.transform);
		BattleScene.SpecialPrefabs(this, gm);
		return go;
	}

	public void Frames(int count) {
		// The loop checks Ended before each frame, so a quit during a long wait stops the
		// remaining frames.
		for (int i = 0; i < count && !Ended; i++) {
			// While the network is busy the frames keep real time, so an answer can come.
			if (EngineHost.RequestsInFlight > 0) System.Threading.Thread.Sleep((int)(FrameTime * 1000));
			EngineHost.Frame(FrameTime);
			if (EngineHost.QuitRequested) {
				output.WriteLine("The game has quit.");
				Ended = true;
			}
		}
	}

	public void Wait(float seconds) { Frames(Math.Max(1, (int)Math.Round(seconds / FrameTime))); }

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	/// <summary>
	/// Blank lines and lines starting with # are ignored. Missing arguments and unreadable numbers
	/// are caught and reported as "cannot read". Press and type take the rest of the trimmed line
	/// after the word, so names and text may contain spaces.
	/// </summary>
	public void Run(string line) {
		string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return;
		try {
			switch (w[0]) {
			case "press": Press(line.Trim().Substring(6).Trim()); break;
			case "click": Click(new Vector2(F(w[1]), F(w[2]))); break;
			case "drag": Drag(new Vector2(F(w[1]), F(w[2])), new Vector2(F(w[3]), F(w[4]))); break;
			// A key tap holds the key for one frame time, which Wait turns into a single frame.
			case "key": Hold(w[1], FrameTime); break;
			case "hold": Hold(w[1], F(w[2])); break;
			case "drop": Drop(w[1], new Vector2(F(w[2]), F(w[3]))); break;
			case "type": Type(line.Trim().Substring(4).Trim()); break;
			case "wait": Wait(F(w[1])); break;
			case "look": output.Write(Look()); break;
			case "quit": Ended = true; break;
			default: output.WriteLine("unknown command: " + w[0]); break;
			}
		} catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException) {
			output.WriteLine("cannot read: " + line);
		}
	}

	/// <summary>
	/// Yields components from every root, skipping inactive objects because GetComponentsInChildren
	/// leaves them out by default.
	/// </summary>
	static IEnumerable<T> OnScreen<T>() where T : Component {
		foreach (GameObject root in EngineHost.Roots()) {
			foreach (T c in root.GetComponentsInChildren<T>()) yield return c;
		}
	}

	// A control can be tapped when it and every panel above it are shown, and it is not in a
	// page parked off-screen.
	static bool Shown(Transform t) {
		// Walks from the control up to its root, so a single hidden panel or parked page anywhere
		// above it is enough to hide it.
		for (; t != null; t = t.parent) {
			if (t.localPosition == BattleScene.Hidden) return false;
			UIPanel p = t.GetComponent<UIPanel>();
			if (p != null && !p.broughtIn) return false;
		}
		return true;
	}

	/// <summary>
	/// Returns a shown match when one exists, and otherwise the first hidden one. That lets Press
	/// tell "not shown" apart from "no control".
	/// </summary>
	public UIControl FindControl(string name) {
		UIControl found = null;
		foreach (UIControl c in OnScreen<UIControl>()) {
			if (c.name != name) continue;
			if (Shown(c.transform)) return c;
			found = found ?? c;
		}
		return found;
	}

	public void Press(string name) {
		UIControl c = FindControl(name);
		if (c == null) {
			output.WriteLine("There is no control named " + name + " on screen.");
		} else if (!c.controlIsEnabled || !Shown(c.transform)) {
			output.WriteLine(name + " is " + (c.controlIsEnabled ? "not shown" : "disabled") + " and takes no press.");
		} else {
			c.Tap();
			Frames(1);
		}
	}

	/// <summary>
	/// Press and release are one frame apart, so the press is seen for one frame and the release on
	/// the next.
	/// </summary>
	public void Click(Vector2 at) {
		EngineHost.SetMouse(at, true);
		Frames(1);
		EngineHost.SetMouse(at, false);
		Frames(1);
	}

	public void Drag(Vector2 from, Vector2 to) {
		// The drag takes one step per 15 pixels but never fewer than 10 steps: 300 pixels gives 20
		// steps, and 90 pixels still gives 10. With the press and release frames it runs steps + 2
		// frames.
		int steps = Math.Max(10, (int)(Vector3.Distance(from, to) / 15f));
		EngineHost.SetMouse(from, true);
		Frames(1);
		for (int i = 1; i <= steps; i++) {
			EngineHost.SetMouse(from + (to - from) * ((float)i / steps), true);
			Frames(1);
		}
		EngineHost.SetMouse(to, false);
		Frames(1);
	}

	static KeyCode Key(string name) {
		switch (name.ToLowerInvariant()) {
		case "escape": case "esc": case "back": return KeyCode.Escape;
		case "up": case "uparrow": return KeyCode.UpArrow;
		case "down": case "downarrow": return KeyCode.DownArrow;
		default: return KeyCode.None;
		}
	}

	public void Hold(string keyName, float seconds) {
		KeyCode key = Key(keyName);
		if (key == KeyCode.None) {
			output.WriteLine("unknown key " + keyName + " (escape, up, down)");
			return;
		}
		// The key stays down for Wait's rounded frame count, then gets one more frame so the
		// release is seen.
		EngineHost.SetKey(key, true);
		Wait(seconds);
		EngineHost.SetKey(key, false);
		Frames(1);
	}

	public void Type(string text) {
		// Only the first shown, enabled text field receives the text.
		foreach (UITextField f in OnScreen<UITextField>()) {
			if (Shown(f.transform) && f.controlIsEnabled) {
				f.Text = text;
				Frames(1);
				return;
			}
		}
		output.WriteLine("There is no text field on screen.");
	}

	public void Drop(string item, Vector2 at) {
		BattleScene.Drop(this, output, item, at);
	}

	public string Look() {
		StringBuilder sb = new StringBuilder();
		foreach (UIPanel p in OnScreen<UIPanel>()) {
			if (!Shown(p.transform)) continue;
			StringBuilder items = new StringBuilder();
			Describe(p.transform, items, true);
			// A panel is listed if it has described content, or if it contains no other active
			// panel. The count includes the panel itself, so a length of 1 means none is nested.
			if (items.Length > 0 || p.GetComponentsInChildren<UIPanel>().Length == 1) sb.Append("[" + p.name + "]\n").Append(items);
		}
		BattleScene.LookUnits(sb);
		return sb.ToString();
	}

	static void Describe(Transform t, StringBuilder sb, bool top) {
		// Nested panels are skipped here because Look gives each one its own entry.
		if (!top && t.GetComponent<UIPanel>() != null) return;
		if (!t.gameObject.activeInHierarchy || t.localPosition == BattleScene.Hidden) return;
		SpriteText text = t.GetComponent<SpriteText>();
		if (text != null && text.Text.Length > 0) sb.Append("  " + text.name + ": \"" + text.Text.Replace("\n", "\\n") + "\"\n");
		// A leaf whose only component is its Transform is listed by name in parentheses, so
		// placeholder objects still show up.
		if (!top && t.childCount == 0 && t.GetComponentsInChildren<Component>().Length == 1) sb.Append("  (" + t.name + ")\n");
		UIControl c = t.GetComponent<UIControl>();
		if (c != null) {
			string kind = c is UIRadioBtn ? "radio" : c is UITextField ? "field" : "button";
			string state = c is UIRadioBtn ? " " + (UIRadioBtn.CONTROL_STATE)c.state : "";
			string value = c is UITextField ? " \"" + ((UITextField)c).Text + "\"" : "";
			sb.Append("  " + kind + " " + c.name + (c.controlIsEnabled ? "" : " (disabled)") + state + value + "\n");
		}
		foreach (Transform child in t) Describe(child, sb, false);
	}
}
