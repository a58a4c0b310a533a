// Stand-in for the plug-in loader's BepInEx.Logging.ManualLogSource: a named log writing
// "[Level:Source] message" lines to standard output.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; private set; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogFatal(object data) { Write("Fatal", data); }
        public void LogError(object data) { Write("Error", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogMessage(object data) { Write("Message", data); }
        public void LogInfo(object data) { Write("Info", data); }
        public void LogDebug(object data) { Write("Debug", data); }

        private void Write(string level, object data)
        {
            // This writes straight to standard output, while BepInEx raises LogEvent and lets
            // registered listeners write.
            Console.Out.WriteLine("[" + level + ":" + SourceName + "] " + data);
        }
    }
}
