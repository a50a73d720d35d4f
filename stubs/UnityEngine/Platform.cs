// Stand-in for the Unity engine's static services and the phone they run on: time, screen,
// application, system info, PlayerPrefs (kept in a file under persistentDataPath), the log, touch
// input, yield instructions, attributes and enums. The phone's values come from plain settings
// (STANDIN_* environment variables, or set by the host), with defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>The phone's settings: host overrides, else environment variables, else defaults.</summary>
    internal static class Device
    {
        internal static Dictionary<string, string> values = new Dictionary<string, string>();
        internal static string dataPath;

        internal static string Get(string name, string fallback)
        {
            lock (values)
            {
                if (values.TryGetValue(name, out string v))
                {
                    return v;
                }
            }
            string env = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(env) ? fallback : env;
        }

        internal static int ScreenSize(int index)
        {
            string[] parts = Get("STANDIN_SCREEN", "1920x1080").Split('x');
            return int.Parse(parts[index]);
        }
    }

    public class Time
    {
        public static float deltaTime { get { return Engine.deltaTime; } }
        /// <summary>
        /// Unity smooths this value over recent frames; here it is the raw frame delta.
        /// </summary>
        public static float smoothDeltaTime { get { return Engine.deltaTime; } }
        public static float time { get { return Engine.time; } }
        public static float realtimeSinceStartup { get { return Engine.unscaledTime; } }
        public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
    }

    public class Screen
    {
        public static int width { get { return Device.ScreenSize(0); } }
        public static int height { get { return Device.ScreenSize(1); } }
        /// <summary>
        /// Unity reports the device's real dpi; this stub always gives 320.
        /// </summary>
        public static float dpi { get { return 320f; } }
        /// <summary>
        /// This value is only stored here; in Unity it controls when the screen dims.
        /// </summary>
        public static int sleepTimeout { get; set; }
    }

    public class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class QualitySettings : Object
    {
        public static int vSyncCount { get; set; }
    }

    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch,
        English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic,
        Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
        Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }

    public class Application
    {
        internal static List<string> openedUrls = new List<string>();
        internal static bool quit;

        /// <summary>
        /// Identifier, version and platform are fixed here, while Unity reports those of the build
        /// and the running device.
        /// </summary>
        public static string identifier { get { return "kr.co.zaldevik.mybody"; } }
        public static string version { get { return "1.0.0"; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// This value is only stored here; in Unity it paces the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; }

        public static SystemLanguage systemLanguage
        {
            get { return (SystemLanguage)Enum.Parse(typeof(SystemLanguage), Device.Get("STANDIN_LANGUAGE", "English")); }
        }

        public static NetworkReachability internetReachability
        {
            get
            {
                switch (Device.Get("STANDIN_NETWORK", "wifi"))
                {
                    case "none": return NetworkReachability.NotReachable;
                    case "mobile": return NetworkReachability.ReachableViaCarrierDataNetwork;
                    default: return NetworkReachability.ReachableViaLocalAreaNetwork;
                }
            }
        }

        public static string persistentDataPath
        {
            get
            {
                if (Device.dataPath == null)
                {
                    string path = Device.Get("STANDIN_DATA", null);
                    Device.dataPath = path ?? Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(Device.dataPath);
                }
                return Device.dataPath;
            }
        }

        /// <summary>
        /// Unlike Unity, nothing is opened: the URL is recorded in openedUrls and logged.
        /// </summary>
        public static void OpenURL(string url)
        {
            lock (openedUrls)
            {
                openedUrls.Add(url);
            }
            Debug.Log("OpenURL " + url);
        }

        /// <summary>
        /// Unity closes the player; this stub only sets the quit flag and logs the call.
        /// </summary>
        public static void Quit()
        {
            quit = true;
            Debug.Log("Application.Quit");
        }
    }

    public class SystemInfo
    {
        /// <summary>
        /// These are fixed values, where Unity reads them from the device.
        /// </summary>
        public static string deviceModel { get { return "StandIn Phone"; } }
        public static string deviceName { get { return "standin"; } }
        public static string deviceUniqueIdentifier { get { return "standin-device-0001"; } }
    }

    public class PlayerPrefs
    {
        private static Dictionary<string, object> data;
        private static readonly object sync = new object();

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, object> Data
        {
            get
            {
                if (data == null)
                {
                    data = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (KeyValuePair<string, string[]> pair in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)))
                        {
                            string v = pair.Value[1];
                            data[pair.Key] = pair.Value[0] == "i" ? int.Parse(v) : (pair.Value[0] == "f" ? (object)float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : v);
                        }
                    }
                }
                return data;
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (sync)
            {
                return Data.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
            }
        }

        private static void Set(string key, object value)
        {
            lock (sync)
            {
                Data[key] = value;
            }
        }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { lock (sync) { return Data.ContainsKey(key); } }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static void Save()
        {
            lock (sync)
            {
                Dictionary<string, string[]> file = new Dictionary<string, string[]>();
                foreach (KeyValuePair<string, object> pair in Data)
                {
                    string type = pair.Value is int ? "i" : (pair.Value is float ? "f" : "s");
                    file[pair.Key] = new[] { type, Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture) };
                }
                File.WriteAllText(FilePath, JsonSerializer.Serialize(file));
            }
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public class Debug
    {
        internal static List<string> entries = new List<string>();
        internal static Action<LogType, string> listener;

        internal static void Write(LogType type, string text)
        {
            lock (entries)
            {
                entries.Add(type + ": " + text);
            }
            listener?.Invoke(type, text);
        }

        public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null"); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null"); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null"); }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        Escape = 27,
    }

    public class Input
    {
        internal static bool touching;
        internal static Touch touch;
        internal static Touch? nextTouch;
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();

        public static int touchCount { get { return touching ? 1 : 0; } }
        /// <summary>
        /// The index is ignored and the single stored touch is returned; Unity tracks several
        /// touches and rejects an index at or past touchCount.
        /// </summary>
        public static Touch GetTouch(int index) { return touch; }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }

        internal static void BeginFrame()
        {
            if (nextTouch.HasValue)
            {
                touch = nextTouch.Value;
                nextTouch = null;
                touching = true;
            }
            else if (touching)
            {
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    touching = false;
                }
                else
                {
                    touch.phase = TouchPhase.Stationary;
                }
            }
            keys = nextKeys;
            nextKeys = new HashSet<KeyCode>();
        }

        internal static void EndFrame()
        {
            keys.Clear();
        }

        internal static void Queue(TouchPhase phase, Vector2 position)
        {
            nextTouch = new Touch { position = position, phase = phase };
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal Routine routine;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal float progressValue;
        internal bool doneFlag;
        private Action<AsyncOperation> completedHandlers;

        public bool allowSceneActivation { get; set; } = true;
        public float progress { get { return progressValue; } }
        public bool isDone { get { return doneFlag; } }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (doneFlag)
                {
                    value(this);
                }
                else
                {
                    completedHandlers += value;
                }
            }
            remove { completedHandlers -= value; }
        }

        internal void Complete()
        {
            progressValue = 1f;
            doneFlag = true;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            handlers?.Invoke(this);
        }

        /// <summary>A scene load: progress climbs to 0.9, then waits for allowSceneActivation.</summary>
        internal void Step()
        {
            if (progressValue < 0.9f)
            {
                progressValue = Math.Min(0.9f, progressValue + 0.3f);
                return;
            }
            if (allowSceneActivation)
            {
                Engine.LoadSceneNow(sceneName);
                Complete();
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Scripting.PreserveAttribute { }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute { }
}
