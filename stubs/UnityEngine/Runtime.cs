// Stand-in for the Unity engine's globals: Time (a fixed step, so runs repeat), Application (paths, levels,
// Quit), Screen, Input (set by the host), Debug (standard output), PlayerPrefs (a JSON file), SystemInfo,
// Resources (files under the Resources folder; prefabs the host registers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float FixedStep = 1f / 30f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static int captureFramerate;
        internal static void Advance()
        {
            // Unlike Unity, where deltaTime is the measured time of the last frame, each frame
            // here advances by FixedStep (1/30 s by default) unless captureFramerate is positive;
            // a captureFramerate of 60 gives 1/60 s per frame.
            deltaTime = captureFramerate > 0 ? 1f / captureFramerate : FixedStep;
            time += deltaTime;
            frameCount++;
        }
        internal static void Reset() { time = 0; deltaTime = 0; frameCount = 0; captureFramerate = 0; }
    }

    public enum RuntimePlatform { OSXEditor, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

    public static class Application
    {
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string dataPath = AppContext.BaseDirectory;
        public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Always true here, unlike Unity, where it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Fixed to Android here, unlike Unity, which reports the platform that is actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string loadedLevelName { get; private set; }

        public static void Quit() { Engine.Quit(); }
        /// <summary>
        /// Only logs the URL, unlike Unity, which hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void LoadLevel(string name)
        {
            Engine.UnloadScene();
            loadedLevelName = name;
            Engine.BuildScene(name);
        }
        public static void LoadLevelAdditive(string name) { Engine.BuildScene(name); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            Engine.RunNextFrame(() => { Engine.BuildScene(name); op.isDone = true; });
            return op;
        }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    public static class Screen
    {
        /// <summary>
        /// Plain settable fields with fixed defaults here, unlike Unity's read-only properties that
        /// report the real screen size.
        /// </summary>
        public static int width = 1024;
        public static int height = 768;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft, autorotateToLandscapeRight;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319, Mouse0 = 323 }

    /// <summary>What the device's sensors and screen report; the host sets it for each frame.</summary>
    public static class Input
    {
        public static readonly List<Touch> Touches = new List<Touch>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 acceleration = new Vector3(0, 0, -1);
        public static DeviceOrientation deviceOrientation = DeviceOrientation.LandscapeLeft;
        public static Vector3 mousePosition;

        public static void PressKey(KeyCode k) { keysDown.Add(k); }
        public static Touch[] touches { get { return Touches.ToArray(); } }
        public static bool GetKeyDown(KeyCode k) { return keysDown.Contains(k); }
        /// <summary>
        /// Same test as GetKeyDown: EndFrame clears the set every frame, so a key counts as held
        /// only in the frame it was pressed. In Unity, GetKey stays true for as long as the key is
        /// held.
        /// </summary>
        public static bool GetKey(KeyCode k) { return keysDown.Contains(k); }
        internal static void EndFrame() { keysDown.Clear(); }
        internal static void Reset() { Touches.Clear(); keysDown.Clear(); acceleration = new Vector3(0, 0, -1); }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        public static event System.Action<string> Logged;
        static void Write(string kind, object message)
        {
            string line = kind + message;
            Console.WriteLine(line);
            if (Logged != null) Logged(line);
        }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception ex) { Write("Exception: ", ex); }
    }

    /// <summary>Kept as a JSON file in persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                return values;
            }
        }
        internal static void Reset() { values = null; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string dflt) { string v; return Values.TryGetValue(key, out v) ? v : dflt; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int dflt) { int v; return int.TryParse(GetString(key, null), out v) ? v : dflt; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel = "Host";
        /// <summary>
        /// Always true here, unlike Unity, which reports what the graphics hardware supports.
        /// </summary>
        public static bool supportsImageEffects { get { return true; } }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public byte[] bytes { get; internal set; }
    }

    /// <summary>Reads Root/&lt;path&gt;.&lt;ext&gt;: .png/.jpg → Texture2D, .wav → AudioClip, .json/.txt/.bytes → TextAsset,
    /// .shader → Shader, .guiskin → GUISkin; GameObject prefabs come from the builders the host registers.</summary>
    public static class Resources
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static void RegisterPrefab(string path, Func<GameObject> builder) { prefabs[path] = builder; }
        internal static void Reset() { prefabs.Clear(); loaded.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            Object o;
            string key = path + "|" + type.Name;
            if (loaded.TryGetValue(key, out o) && o) return o;
            o = null;
            Func<GameObject> builder;
            if ((type == typeof(Object) || type == typeof(GameObject)) && prefabs.TryGetValue(path, out builder))
                o = Engine.BuildAsset(builder);
            else
                foreach (string file in Files(path))
                {
                    o = LoadFile(file);
                    if (o != null && type.IsInstanceOfType(o)) break;
                    o = null;
                }
            if (o != null) loaded[key] = o;
            return o;
        }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), type)).Where(o => o != null).Distinct().ToArray();
        }
        /// <summary>
        /// Empty body: nothing is released and the load cache keeps its entries, unlike Unity,
        /// which unloads assets that nothing references.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        // Unity's resource paths ignore case.
        static IEnumerable<string> Files(string path)
        {
            string dir = Root;
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1 && dir != null; i++)
                dir = Directory.Exists(dir) ? Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) : null;
            if (dir == null || !Directory.Exists(dir)) return new string[0];
            string name = parts[parts.Length - 1];
            return Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal);
        }

        internal static Object LoadFile(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            Object o = FromBytes(name, Path.GetExtension(file).ToLowerInvariant(), File.ReadAllBytes(file));
            return o;
        }

        internal static Object FromBytes(string name, string ext, byte[] data)
        {
            Object o;
            switch (ext)
            {
                case ".png": case ".jpg": case ".jpeg":
                    Texture2D t = new Texture2D(2, 2);
                    t.LoadImage(data);
                    o = t;
                    break;
                case ".wav": o = AudioClip.FromWav(name, data); break;
                case ".shader": o = new Shader(); break;
                case ".guiskin": o = GUISkin.FromJson(System.Text.Encoding.UTF8.GetString(data)); break;
                case ".json": case ".txt": case ".bytes": case ".xml":
                    o = new TextAsset { text = System.Text.Encoding.UTF8.GetString(data), bytes = data };
                    break;
                default: return null;
            }
            o.name = name;
            return o;
        }
    }
}
