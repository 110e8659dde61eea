// Stand-in for UnityEngine's static services (engine not available here): Application, Debug, PlayerPrefs, Screen, attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static readonly string root = Path.Combine(Path.GetTempPath(), "hunter-game");

        // Settable by the host (temp folders in tests).
        public static string persistentDataPath { get; set; } = Path.Combine(root, "persistent");
        public static string dataPath { get; set; } = Path.Combine(root, "data");
        public static string streamingAssetsPath { get; set; } = Path.Combine(root, "streaming");
        /// <summary>
        /// Unless the host sets it, platform stays LinuxPlayer, unlike Unity, which reports the
        /// platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform { get; set; }

        public static event LogCallback logMessageReceived;

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Write("", message, LogType.Log, ""); }
        public static void LogWarning(object message) { Write("[Warning] ", message, LogType.Warning, ""); }
        public static void LogError(object message) { Write("[Error] ", message, LogType.Error, ""); }
        public static void LogException(Exception exception) { Write("[Error] ", exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? ""); }

        static void Write(string prefix, object message, LogType type, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            // Messages go to standard output, with a [Warning] or [Error] prefix, unlike Unity,
            // which writes them to its console and player log.
            Console.Out.WriteLine(prefix + text);
            Application.Raise(text, stackTrace, type);
        }
    }

    // In memory only.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static void DeleteKey(string key) { values.Remove(key); }
        public static void DeleteAll() { values.Clear(); }
        /// <summary>
        /// Save does nothing in this stub, since values live only in memory, unlike Unity, which
        /// writes the preferences to storage.
        /// </summary>
        public static void Save() { }
    }

    public static class Screen
    {
        /// <summary>
        /// The value is only stored here, unlike Unity, where setting sleepTimeout changes whether
        /// the device screen dims.
        /// </summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute() { }
        /// <summary>
        /// This stub drops minLines and maxLines, unlike Unity, which keeps them as fields for the
        /// inspector.
        /// </summary>
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}

namespace UnityEngine.Scripting
{
    public sealed class PreserveAttribute : Attribute
    {
    }
}

// Namespaces that src imports but uses nothing from; one placeholder type each so the using directives resolve.
namespace Mirror { internal static class NamespaceAnchor { } }
namespace Unity.Burst { internal static class NamespaceAnchor { } }
namespace Unity.VisualScripting { internal static class NamespaceAnchor { } }
namespace UnityEngine.Video { internal static class NamespaceAnchor { } }
namespace UnityEngine.EventSystems { internal static class NamespaceAnchor { } }
