// Stand-in for the engine's UnityEngine.Debug: log lines to standard output as "[Level:Unity] message".
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string level, object message) { Console.WriteLine("[" + level + ":Unity] " + message); }

        public static void Log(object message) { Write("Info", message); }
        /// <summary>
        /// This stub drops the context object; Unity uses it to link the log entry to that object.
        /// </summary>
        public static void Log(object message, Object context) { Write("Info", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }
        public static void LogException(Exception exception) { Write("Error", exception); }
        public static void LogException(Exception exception, Object context) { Write("Error", exception); }
    }
}
