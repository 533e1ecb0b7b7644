// A plain stand-in for the Unity engine (not Unity's code): sound, renderer, animator, PlayerPrefs,
// the application and the Android activity. Devices print one line or keep values only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public class AudioClip : Object { }

	public class AudioSource : Behaviour {
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { Console.WriteLine("sound " + clip.name); }
	}

	public class SpriteRenderer : Component {
		public Color color;
	}

	public class Animator : Behaviour {
		public string trigger;

		public void SetTrigger(string name) { trigger = name; }
	}

	/// <summary>Keys kept in one small file, or in memory only when the host gives no file.</summary>
	public static class PlayerPrefs {
		static Dictionary<string, string> prefs = new Dictionary<string, string>();
		static string file;

		public static void Open(string path) {
			file = path;
			prefs = path != null && File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
		}

		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out string v) ? v : defaultValue;
		public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out string v) ? int.Parse(v) : defaultValue;
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }

		public static void SetString(string key, string value) {
			prefs[key] = value;
			if (file != null) File.WriteAllLines(file, prefs.Select(p => p.Key + "\t" + p.Value));
		}
	}

	public enum RuntimePlatform { LinuxPlayer, Android }

	public static class Application {
		/// <summary>Set by the host: a desktop value, or Android.</summary>
		public static RuntimePlatform platform;
		/// <summary>Read by the host: Quit was called, so its loop ends.</summary>
		public static bool quit;

		public static void Quit() {
			Console.WriteLine("quit");
			quit = true;
		}
	}

	/// <summary>The Android activity: each call prints `android METHOD ARGS` and does nothing else.</summary>
	public class AndroidJavaObject {
		public void Call(string methodName, params object[] args) {
			Console.WriteLine(string.Join(" ", args.Prepend(methodName).Prepend("android")));
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) { }

		public T GetStatic<T>(string fieldName) where T : new() => new T();
	}
}
