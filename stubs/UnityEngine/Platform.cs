// Stand-in for Unity's platform services: Application, Debug and its log, PlayerPrefs, and the parts not rebuilt (renderers, camera, screen, audio, navigation, Android bridge, WWW).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's platform services on a desktop host. The platform always reports
    /// LinuxPlayer, and logs go to the console and to logMessageReceived. Rendering, audio and
    /// screen types hold plain data, and Android calls throw.
    /// </summary>
    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/');

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity, the folder can be chosen through this environment variable, and it
                // is created on every read.
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA");
                path = string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "PersistentData") : path;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() => Engine.Quit();

        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        public static void Log(object message) => Write(message?.ToString() ?? "Null", "", LogType.Log);

        public static void LogWarning(object message) => Write(message?.ToString() ?? "Null", "", LogType.Warning);

        public static void LogError(object message) => Write(message?.ToString() ?? "Null", Environment.StackTrace, LogType.Error);

        public static void LogException(Exception exception) => Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);

        private static void Write(string condition, string stackTrace, LogType type)
        {
            if (unityLogger.logEnabled)
            {
                Console.WriteLine(type == LogType.Log ? condition : type + ": " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
                Application.Log(condition, stackTrace, type);
            }
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> prefs;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Prefs => prefs ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            // Each set rewrites the whole JSON file at once, whereas Unity keeps changes in memory
            // until Save or quit; only strings are supported here.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }

        internal static void Reset() => prefs = null;
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class ParticleSystem : Component
    {
        public float startSize = 1f;
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.MainCamera();

        // One screen unit is one world unit here.
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Handheld
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which vibrates the device on handhelds.
        /// </summary>
        public static void Vibrate()
        {
        }
    }

    // Records what it plays; nothing is heard.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        public void Pause() => isPlaying = false;
    }

    // Reached only on Android: there is no Java VM here.
    public class AndroidJavaObject
    {
        internal AndroidJavaObject() => throw Unsupported();

        internal static NotSupportedException Unsupported() => new NotSupportedException("No Java VM here: Android only.");

        public void Call(string methodName, params object[] args) => throw Unsupported();

        public T Call<T>(string methodName, params object[] args) => throw Unsupported();
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }

        public T GetStatic<T>(string fieldName) => throw Unsupported();
    }

    // Reached only on Android.
    public class WWW
    {
        public WWW(string url) => throw AndroidJavaObject.Unsupported();

        public bool isDone => throw AndroidJavaObject.Unsupported();

        public byte[] bytes => throw AndroidJavaObject.Unsupported();

        public string error => throw AndroidJavaObject.Unsupported();
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
    }
}
