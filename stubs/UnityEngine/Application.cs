// Stand-in for the Unity engine's services: Application, Screen (1080 x 1920), Time (1/60 s a
// frame), Debug (one line on standard output), PlayerPrefs (a file in persistentDataPath),
// Resources (files under Resources/ beside the assemblies, or the data folder's), TextAsset,
// ScriptableObject, JsonUtility (Unity's field rules, through Newtonsoft.Json), Input (touches the
// host injects).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public enum SystemLanguage { English = 10, French = 14 }

	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		/// <summary>
		/// Fixed here; Unity returns the version set in the player settings.
		/// </summary>
		public static string version { get { return "1.0"; } }

		/// <summary>
		/// Only stored: frames stay 1/60 s of game time whatever it holds, where Unity paces frames
		/// by it.
		/// </summary>
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>The machine's language: French where its culture is French, else English.</summary>
		public static SystemLanguage systemLanguage
		{
			get { return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? SystemLanguage.French : SystemLanguage.English; }
		}

		/// <summary>The folder named by GAME_DATA_DIR, else ./data.</summary>
		public static string persistentDataPath
		{
			get
			{
				var dir = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>
		/// Only logs the address; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

		public static void Quit() { Engine.Quit(); }

		internal static void Logged(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
	}

	public static class Screen
	{
		public static int width { get { return 1080; } }

		public static int height { get { return 1920; } }

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
	}

	public static class Time
	{
		public static float timeScale { get; set; } = 1f;

		public static float deltaTime { get { return Engine.FrameTime * timeScale; } }

		public static float unscaledDeltaTime { get { return Engine.FrameTime; } }

		public static float time { get { return (float)Engine.s_time; } }

		public static float unscaledTime { get { return (float)Engine.s_unscaledTime; } }

		/// <summary>
		/// Game time here, advancing only as frames run and ignoring timeScale; Unity reports real
		/// elapsed time.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)Engine.s_unscaledTime; } }

		public static int frameCount { get { return Engine.s_frame; } }
	}

	public static class Debug
	{
		static readonly object s_lock = new object();

		static void Write(string prefix, object message, LogType type, string stack = "")
		{
			var text = message == null ? "Null" : message.ToString();
			lock (s_lock) Console.Out.WriteLine(prefix + text);
			Application.Logged(text, stack, type);
		}

		public static void Log(object message) { Write("", message, LogType.Log); }

		public static void Log(object message, Object context) { Log(message); }

		public static void LogWarning(object message) { Write("[warning] ", message, LogType.Warning); }

		public static void LogWarning(object message, Object context) { LogWarning(message); }

		public static void LogError(object message) { Write("[error] ", message, LogType.Error, Environment.StackTrace); }

		public static void LogError(object message, Object context) { LogError(message); }

		public static void LogException(Exception exception)
		{
			var frames = (exception.StackTrace ?? "").Split('\n').Select(f => f.Trim()).Where(f => f.StartsWith("at ") && !f.StartsWith("at System.")).Take(4)
				.Select(f => System.Text.RegularExpressions.Regex.Replace(f, @"^at (.*?)(\(.*\))?( in .*[/\\](.*))?$", "$1 ($4)"));
			Write("[error] ", exception.GetType().Name + ": " + exception.Message + " at " + string.Join(" < ", frames), LogType.Exception, exception.StackTrace ?? "");
		}

		public static void LogException(Exception exception, Object context) { LogException(exception); }
	}

	/// <summary>Kept in PlayerPrefs.json in persistentDataPath, written at each change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static string s_path;

		static Dictionary<string, object> Values
		{
			get
			{
				var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (s_values == null || s_path != path) {
					s_path = path;
					s_values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
				}
				return s_values;
			}
		}

		internal static void Forget() { s_values = null; }

		static void Set(string key, object value)
		{
			Values[key] = value;
			Save();
		}

		static T Get<T>(string key, T defaultValue)
		{
			object v;
			// Converts whatever type was stored: SetString("k", "5") then GetInt("k") gives 5
			// here, and a float rounds to an int, where Unity returns the default for a key of
			// another type.
			return Values.TryGetValue(key, out v) ? (T)Convert.ChangeType(v, typeof(T)) : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }

		public static void SetFloat(string key, float value) { Set(key, value); }

		public static void SetString(string key, string value) { Set(key, value); }

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }

		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }

		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save() { File.WriteAllText(s_path ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonConvert.SerializeObject(Values)); }
	}

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset() : this("") { }

		public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text); }

		internal TextAsset(byte[] bytes) { m_bytes = bytes; }

		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }

		public byte[] bytes { get { return m_bytes; } }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			foreach (var message in new[] { "Awake", "OnEnable" }) {
				var m = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (m != null) m.Invoke(so, null);
			}
			return so;
		}
	}

	/// <summary>
	/// Loads Resources/&lt;path&gt;.* beside the assemblies; .bytes, .txt, .csv and .json are TextAssets.
	/// A folder of the data folder stands instead for the Resources folder of that name, the project's
	/// one folder where the quest editor writes and deletes its rooms: read the first time while empty,
	/// it takes the built-in folder's files, so that it holds every file that the game has not deleted.
	/// </summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static readonly string[] s_textExtensions = { ".bytes", ".txt", ".csv", ".json" };

		internal static void ClearCache() { s_cache.Clear(); }

		public static Object Load(string path)
		{
			Object found;
			if (s_cache.TryGetValue(path, out found)) return found;
			var dir = Path.GetDirectoryName(path);
			var written = Path.Combine(Application.persistentDataPath, dir);
			var builtIn = Path.Combine(AppContext.BaseDirectory, "Resources");
			var root = dir != "" && Directory.Exists(written) ? Application.persistentDataPath : builtIn;
			if (root != builtIn && !Directory.EnumerateFiles(written).Any() && Directory.Exists(Path.Combine(builtIn, dir)))
				foreach (var f in Directory.GetFiles(Path.Combine(builtIn, dir))) File.Copy(f, Path.Combine(written, Path.GetFileName(f)));
			var file = s_textExtensions.Select(e => Path.Combine(root, path + e)).FirstOrDefault(File.Exists);
			// Only text files load: a path to any other asset, or Load<T> for another type, gives
			// null here, where Unity also loads prefabs, sprites and audio.
			if (file != null) found = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			s_cache[path] = found;
			return found;
		}

		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
	}

	public static class JsonUtility
	{
		/// <summary>Unity's rules: public and [SerializeField] fields, no properties, no references to engine objects.</summary>
		class UnityContract : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				// Any public or [SerializeField] field passes, dictionaries included, where
				// Unity's JsonUtility skips dictionary fields.
				return Engine.SerializedFields(objectType, false).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}

		static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings {
			ContractResolver = new UnityContract(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
		}

		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, s_settings); }

		public static object FromJson(string json, Type type) { return JsonConvert.DeserializeObject(json, type, s_settings); }

		public static void FromJsonOverwrite(string json, object objectToOverwrite) { JsonConvert.PopulateObject(json, objectToOverwrite, s_settings); }
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }

		public Vector2 position { get; set; }

		public Vector2 deltaPosition { get; set; }

		public TouchPhase phase { get; set; }

		public int tapCount { get; set; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	/// <summary>The touches of this frame, which the host injects with Engine's SetTouches.</summary>
	public static class Input
	{
		internal static Touch[] s_touches = new Touch[0];

		public static Touch[] touches { get { return s_touches; } }

		public static int touchCount { get { return s_touches.Length; } }

		public static Vector3 mousePosition { get { return s_touches.Length > 0 ? new Vector3(s_touches[0].position.x, s_touches[0].position.y, 0f) : new Vector3(0f, 0f, 0f); } }

		public static bool GetMouseButtonDown(int button) { return button == 0 && s_touches.Any(t => t.phase == TouchPhase.Began); }

		public static bool GetMouseButton(int button) { return button == 0 && s_touches.Length > 0 && s_touches[0].phase != TouchPhase.Ended; }

		/// <summary>
		/// Always false here, so Escape never triggers, unlike Unity, which reads the keyboard.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return false; }

		/// <summary>The host's handle (not a Unity API): the touches the next frames see.</summary>
		public static void SetTouches(params Touch[] touches) { s_touches = touches; }
	}
}

namespace UnityEngine.Rendering
{
	/// <summary>The splash screen is over one second of game time after Begin.</summary>
	public static class SplashScreen
	{
		static float s_end = -1f;

		public static void Begin() { s_end = Time.time + 1f; }

		public static void Draw() { }

		public static bool isFinished { get { return s_end >= 0f && Time.time >= s_end; } }
	}
}
