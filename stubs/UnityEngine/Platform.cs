// Stand-in for the engine's Time, Application, Screen, SystemInfo, Debug and the other device-facing statics.
using System;

namespace UnityEngine
{
    /// <summary>Game time that follows the frames the host steps, never the wall clock.</summary>
    public static class Time
    {
        static float scale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = Engine.FrameTime;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; } = Engine.FrameTime;
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set
            {
                if (value < 0f)
                    throw new ArgumentException("Time.timeScale can't be negative");
                scale = value;
            }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * scale;
            time += deltaTime;
            unscaledTime += dt;
            // Real time here is only the sum of the stepped frame lengths. Unity's
            // realtimeSinceStartup reads the system clock, so it also moves between frames and
            // while time is scaled to zero.
            realtimeSinceStartup += dt;
        }

        internal static void Reset()
        {
            scale = 1f;
            time = unscaledTime = realtimeSinceStartup = 0f;
            deltaTime = unscaledDeltaTime = Engine.FrameTime;
            frameCount = 0;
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

    public enum StackTraceLogType
    {
        None,
        ScriptOnly,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public enum SystemLanguage
    {
        English = 10,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath => Engine.PersistentDataPath;
        /// <summary>
        /// Always false, whatever the host. Unity reports whether the build runs on a mobile
        /// platform.
        /// </summary>
        public static bool isMobilePlatform => false;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => Engine.Reachability;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// This does nothing, so log stack traces never change. In Unity it sets how much stack
        /// trace each log type carries.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }

        /// <summary>Opens nothing: no browser on this machine; the URL is written to the log.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static void Quit()
        {
            Engine.SendApplicationQuit();
            Engine.QuitRequested = true;
        }

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void Reset()
        {
            logMessageReceived = null;
            targetFrameRate = -1;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    /// <summary>A portrait phone screen of fixed size.</summary>
    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        /// <summary>
        /// Always the whole fixed screen. Unity gives the part of the device screen left clear of
        /// notches and rounded corners.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }

    public static class SystemInfo
    {
        /// <summary>A fixed id for this machine's game (no device to read).</summary>
        public static string deviceUniqueIdentifier => "00000000000000000000000000000001";
    }

    public static class Debug
    {
        public static bool isDebugBuild => Engine.DebugBuild;

        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
            Application.Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        /// <summary>Pauses the editor; there is none.</summary>
        public static void Break() { }

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Raise(text, "", type);
        }
    }

    public static class AndroidJNIHelper
    {
        public static bool debug { get; set; }
    }

    public sealed class MasterServer
    {
        public static string ipAddress { get; set; }
        public static int port { get; set; }
    }
}
