// Stand-in for the engine: Application, Screen, Debug (console output plus a readable log) and GUI.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32
    }

    public static class Application
    {
        // Set by the host; LinuxPlayer after Host.Reset.
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height can be set here; Unity's Screen.width and Screen.height are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        const int Kept = 500;

        // The last messages, each as "Log: text", "Warning: text", "Error: text" or "Exception: text"; cleared by Host.Reset.
        public static readonly List<string> Messages = new List<string>();


        static void Write(LogType type, object message, Object context)
        {
            // Here a context's name is added to the message text, which Unity's Debug.LogError
            // does not do.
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
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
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
