// Stand-in for the plug-in loader's BepInEx.Logging.Logger: hands out named log sources.
namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) { return new ManualLogSource(sourceName); }
    }
}
