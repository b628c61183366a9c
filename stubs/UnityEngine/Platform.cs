// Stand-in for UnityEngine's Application, Screen, Input and PlayerPrefs: the host sets the screen
// and the input for each frame; PlayerPrefs keeps its keys in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Application
	{
		public static void LoadLevel(int index) { Loop.levelToLoad = index; }

		public static void OpenURL(string url) {
			EngineHost.OpenedUrls.Add(url);
			Debug.Log("Opening URL: " + url);
		}

		public static void Quit() { EngineHost.QuitRequested = true; }
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 960;
		public static int height { get; internal set; } = 640;
	}

	public enum KeyCode { None, Escape, UpArrow, DownArrow, Mouse0 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	public static class Input
	{
		internal static bool mouseNow, mouseFrame, mouseFrameBefore;
		internal static readonly HashSet<KeyCode> keysNow = new HashSet<KeyCode>();
		static HashSet<KeyCode> keysFrame = new HashSet<KeyCode>();
		static HashSet<KeyCode> keysBefore = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; internal set; }
		public static bool multiTouchEnabled { get { return false; } }
		public static Touch[] touches { get { return new Touch[0]; } }

		// The state the host gave is fixed for the whole frame; Down and Up hold only in the frame
		// where it changed.
		internal static void BeginFrame() {
			mouseFrame = mouseNow;
			keysFrame = new HashSet<KeyCode>(keysNow);
		}

		internal static void EndFrame() {
			mouseFrameBefore = mouseFrame;
			keysBefore = keysFrame;
		}

		internal static void Clear() {
			mouseNow = mouseFrame = mouseFrameBefore = false;
			keysNow.Clear();
			keysFrame.Clear();
			keysBefore.Clear();
		}

		/// <summary>
		/// Only the left button (0) is ever reported; Unity also reports buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && mouseFrame; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseFrame && !mouseFrameBefore; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !mouseFrame && mouseFrameBefore; }
		public static bool GetKey(KeyCode key) { return keysFrame.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysFrame.Contains(key) && !keysBefore.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !keysFrame.Contains(key) && keysBefore.Contains(key); }
	}

	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static string path;
		static Store store = new Store();

		internal static void Open(string file) {
			path = file;
			Reload();
		}

		internal static void Reload() {
			store = path != null && File.Exists(path) && new FileInfo(path).Length > 0 ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
		}

		static void Save() {
			if (path != null) File.WriteAllText(path, JsonSerializer.Serialize(store));
		}

		public static int GetInt(string key, int defaultValue) {
			int v;
			return store.ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue) {
			float v;
			return store.floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key, string defaultValue) {
			string v;
			return store.strings.TryGetValue(key, out v) ? v : defaultValue;
		}

		/// <summary>
		/// Writes the file on every set; Unity keeps changes in memory until Save or quit.
		/// </summary>
		public static void SetInt(string key, int value) { store.ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { store.floats[key] = value; Save(); }
		public static void SetString(string key, string value) { store.strings[key] = value; Save(); }
	}
}
