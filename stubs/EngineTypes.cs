// Stands in for the Unity engine (headless): value types, assets, Resources, Application,
// PlayerPrefs, Time, Input, Debug, Random, Screen, quality/audio/loading-indicator state and the
// few built-in components the scripts touch. What the scripts set is kept so the host can read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2(0, 0); } }

		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }

		public bool Equals(Vector2 o) { return x == o.x && y == o.y; }
		public override bool Equals(object o) { return o is Vector2 v && Equals(v); }
		public override int GetHashCode() { return HashCode.Combine(x, y); }
		public override string ToString() { return "(" + x.ToString("F2", CultureInfo.InvariantCulture) + ", " + y.ToString("F2", CultureInfo.InvariantCulture) + ")"; }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) : this(x, y, 0) { }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

		public override string ToString() { return "(" + x.ToString("F2", CultureInfo.InvariantCulture) + ", " + y.ToString("F2", CultureInfo.InvariantCulture) + ", " + z.ToString("F2", CultureInfo.InvariantCulture) + ")"; }
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1) { }

		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color black { get { return new Color(0, 0, 0, 1); } }

		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public struct Rect
	{
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }
	}

	public static class Mathf
	{
		public static float Clamp01(float v) { return v < 0 ? 0 : v > 1 ? 1 : v; }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
	}

	public static class Random
	{
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }

		// max exclusive; min when the range is empty.
		public static int Range(int minInclusive, int maxExclusive)
		{
			return minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive)
				: minInclusive > maxExclusive ? rng.Next(maxExclusive + 1, minInclusive + 1) : minInclusive;
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
		}
	}

	public static class Time
	{
		/// <summary>
		/// Fixed at one sixtieth of a second for every frame, whereas Unity reports the measured
		/// time of the last frame.
		/// </summary>
		public static float deltaTime { get { return 1f / 60; } }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		/// <summary>
		/// Only the left button (0) can read true, from Host.mouseDown; Unity also reports buttons
		/// 1 and 2.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && Host.mouseDown; }
		public static bool GetKey(KeyCode key) { return key == KeyCode.Escape && Host.backHeld; }
		public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Escape && Host.escape; }
		/// <summary>
		/// Always the screen centre here, whereas Unity gives the pointer's current position.
		/// </summary>
		public static Vector3 mousePosition { get { return new Vector3(Screen.width / 2, Screen.height / 2, 0); } }
	}

	public static class Debug
	{
		public static void Log(object message) { Host.Write(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Host.Write("Warning: " + message); }
		public static void LogError(object message) { Host.Write("Error: " + message); }

		// Also recorded in Host.Errors, so tests can fail on it.
		public static void LogException(Exception exception)
		{
			lock (Host.Errors) Host.Errors.Add(exception.ToString());
			Host.Write("Exception: " + exception);
		}
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

	public enum SystemLanguage
	{
		Arabic, Chinese, Dutch, English, French, German, Italian, Japanese, Korean, Portuguese, Russian, Spanish,
		Thai, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public static class Application
	{
		static string dataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");

		// The folder always exists, as on a device.
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(dataPath); return dataPath; }
			internal set { dataPath = value; }
		}

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		/// <summary>
		/// The language starts as Japanese and the platform is always Android, whatever machine
		/// runs the code; Unity reports the real device's values.
		/// </summary>
		public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.Japanese;
		public static bool isShowingSplashScreen { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate { get; set; } = -1;
	}

	// Kept in <persistentDataPath>/PlayerPrefs.txt, read on first use, written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, int> data;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, int> Data
		{
			get
			{
				if (data != null && loadedFrom == FilePath) return data;
				loadedFrom = FilePath;
				data = new Dictionary<string, int>();
				if (File.Exists(loadedFrom))
				{
					foreach (string line in File.ReadAllLines(loadedFrom))
					{
						string[] p = line.Split('\t');
						if (p.Length != 2) continue;
						data[Uri.UnescapeDataString(p[0])] = int.Parse(p[1], CultureInfo.InvariantCulture);
					}
				}
				return data;
			}
		}

		internal static void Forget() { data = null; }

		public static int GetInt(string key, int defaultValue = 0) { return Data.TryGetValue(key, out int v) ? v : defaultValue; }
		/// <summary>
		/// Each SetInt rewrites the file at once, whereas Unity keeps changes in memory until Save
		/// is called or the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { Data[key] = value; Save(); }

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, int> kv in Data)
			{
				lines.Add(Uri.EscapeDataString(kv.Key) + "\t" + kv.Value.ToString(CultureInfo.InvariantCulture));
			}
			File.WriteAllLines(FilePath, lines);
		}
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1080 by 1920 portrait size; Unity reports the real display.
		/// </summary>
		public static int width { get; } = 1080;
		public static int height { get; } = 1920;
	}

	public static class QualitySettings
	{
		static int level = 2;

		public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Math.Clamp(index, 0, names.Length - 1); }

		internal static void Reset() { level = 2; }
	}

	public static class Handheld
	{
		internal static bool indicator;

		public static void StartActivityIndicator() { indicator = true; }
		public static void StopActivityIndicator() { indicator = false; }
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1;
	}

	public sealed class AudioClip : Object { }

	public sealed class AudioSource : Behaviour
	{
		float vol = 1;

		public AudioClip clip { get; set; }
		public bool isPlaying { get; private set; }
		public float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }

		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		/// <summary>
		/// Does nothing here; Unity plays the clip once through this source.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
	}

	public sealed class Camera : Behaviour
	{
		// The enabled camera tagged MainCamera; one is made (and kept across scenes) when there is none.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Host.objects)
				{
					if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				// When no enabled MainCamera exists, one is created and kept across scenes,
				// whereas Unity's Camera.main returns null.
				GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
				DontDestroyOnLoad(cam);
				return cam.AddComponent<Camera>();
			}
		}

		// 100 screen pixels per world unit, origin at the screen centre.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return new Vector3((position.x - Screen.width / 2f) / 100, (position.y - Screen.height / 2f) / 100, position.z);
		}
	}

	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public void SetInteger(string name, int value) { ints[name] = value; }
		public int GetInteger(string name) { return ints.TryGetValue(name, out int v) ? v : 0; }
	}

	public sealed class ParticleSystem : Component
	{
		internal bool emissionOn = true;

		public bool isPlaying { get; private set; }
		public EmissionModule emission { get { return new EmissionModule(this); } }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { }

		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public bool enabled { get { return system.emissionOn; } set { system.emissionOn = value; } }
		}
	}

	public sealed class SpriteRenderer : Component
	{
		public Sprite sprite { get; set; }
	}

	public sealed class Sprite : Object { }

	public sealed class Font : Object { }

	public sealed class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public enum TextureFormat { RGB24, RGBA32, ARGB32 }

	public class Texture : Object { }

	// Headless: no pixels are read or kept.
	public sealed class Texture2D : Texture
	{
		internal Texture2D() { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

		public void ReadPixels(Rect source, int destX, int destY) { }

		public void Apply() { }

		// Nothing is rendered, so there is no image to encode.
		public byte[] EncodeToPNG() { return new byte[0]; }
	}

	public class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawTexture(Rect position, Texture image) { }
	}

	// One object per path. Registered prefab paths give the prefab, TextAsset reads
	// Resources/<path>.txt, other kinds give a blank placeholder named after the path (missing art).
	public static class Resources
	{
		public static Object Load(string path)
		{
			if (path == null) return null;
			if (Host.prefabs.ContainsKey(path)) return Load<GameObject>(path);
			if (File.Exists(TextFile(path))) return Load<TextAsset>(path);
			return Load<AudioClip>(path);  // the only other kind the scripts load untyped
		}

		public static T Load<T>(string path) where T : Object
		{
			if (path == null) return null;
			if (typeof(T) == typeof(Object)) return (T)Load(path);
			string key = typeof(T).Name + ":" + path;
			if (Host.resources.TryGetValue(key, out Object found)) return (T)found;
			Object made;
			if (typeof(T) == typeof(GameObject))
			{
				if (!Host.prefabs.ContainsKey(path)) Debug.LogWarning("Resources.Load: no prefab registered at " + path);
				made = Host.prefabs.ContainsKey(path) ? Host.BuildPrefab(path, true, null, Vector3.zero, Quaternion.identity) : null;
			}
			else if (typeof(T) == typeof(TextAsset)) made = File.Exists(TextFile(path)) ? new TextAsset { text = File.ReadAllText(TextFile(path)) } : null;
			else made = (Object)Activator.CreateInstance(typeof(T), true);
			if (made == null) return null;
			if (made.objName == null) made.objName = path;
			Host.resources[key] = made;
			return (T)made;
		}

		static string TextFile(string path) { return Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt"); }
	}
}
