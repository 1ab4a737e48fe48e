// Stand-in for the engine: Application, Screen, Debug (console output plus a readable log) and GUI.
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
        LinuxEditor = 16,
        WebGLPlayer = 17,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32,
        PS5 = 44,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37
    }

    public static class Application
    {
        // Set by the host; LinuxPlayer after Host.Reset.
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UIScripts-persistent");
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        const int Kept = 500;

        // The last messages, each as "Log: text", "Warning: text", "Error: text" or "Exception: text"; cleared by Host.Reset.
        public static readonly List<string> Messages = new List<string>();


        static void Write(LogType type, object message, Object context)
        {
            string text = (message == null ? "Null" : message.ToString()) + (ReferenceEquals(context, null) ? "" : " [" + context.name + "]");
            Messages.Add(type + ": " + text);
            if (Messages.Count > Kept)
                Messages.RemoveAt(0);
            if (type == LogType.Log)
                Console.Out.WriteLine(text);
            else
                Console.Error.WriteLine(type + ": " + text);
        }

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, null);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception, context);
    }

    public static class GUI
    {
        public static Color backgroundColor { get; set; } = Color.white;
    }
}
