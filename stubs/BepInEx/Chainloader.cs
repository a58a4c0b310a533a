// Stand-in for the plug-in loader's BepInEx.Bootstrap.Chainloader: finds the plug-ins under
// BepInEx/plugins/<name>/, orders them by their dependencies and starts each on its own object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        private static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("BepInEx");

        // Called by the host once the game is up.
        public static void Start()
        {
            Dictionary<string, Type> types = new Dictionary<string, Type>();
            List<PluginInfo> found = new List<PluginInfo>();
            // Only DLLs directly inside each subfolder are scanned, while BepInEx searches the
            // plugins folder and every subfolder below it.
            string[] dirs = Directory.Exists(Paths.PluginPath) ? Directory.GetDirectories(Paths.PluginPath) : new string[0];
            Array.Sort(dirs, StringComparer.Ordinal);
            // A plug-in assembly that needs another plug-in's assembly finds it in the plug-in folders.
            if (dirs.Length > 0) AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                foreach (string f in Directory.GetFiles(Paths.PluginPath, new AssemblyName(e.Name).Name + ".dll", SearchOption.AllDirectories))
                    return Assembly.LoadFrom(f);
                return null;
            };
            foreach (string dir in dirs)
                foreach (string dll in Directory.GetFiles(dir, "*.dll"))
                {
                    Type[] all;
                    try { all = Assembly.LoadFrom(dll).GetTypes(); }
                    catch (Exception e) { Log.LogError("Could not load " + dll + ": " + e.Message); continue; }
                    foreach (Type t in all)
                    {
                        BepInPlugin meta = t.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(t) ? null : MetadataHelper.GetMetadata(t);
                        // A repeated GUID keeps the first type found, in ordinal folder order,
                        // while BepInEx keeps the highest version and warns about the rest.
                        if (meta == null || types.ContainsKey(meta.GUID)) continue;
                        types[meta.GUID] = t;
                        found.Add(new PluginInfo { Metadata = meta, Dependencies = MetadataHelper.GetDependencies(t),
                                                   TypeName = t.FullName, Location = dll });
                    }
                }
            Log.LogInfo(found.Count + " plugins to load");

            List<PluginInfo> ordered = new List<PluginInfo>();
            foreach (PluginInfo info in found) Order(info, found, ordered, new HashSet<PluginInfo>());
            foreach (PluginInfo info in ordered)
            {
                List<string> missing = new List<string>();
                foreach (BepInDependency dep in info.Dependencies)
                    if ((dep.Flags & BepInDependency.DependencyFlags.HardDependency) != 0 && !PluginInfos.ContainsKey(dep.DependencyGUID))
                        missing.Add(dep.DependencyGUID);
                if (missing.Count > 0)
                {
                    Log.LogError("Could not load [" + info + "] because it has missing dependencies: " + string.Join(", ", missing));
                    continue;
                }
                Log.LogInfo("Loading [" + info + "]");
                PluginInfos[info.Metadata.GUID] = info;
                try
                {
                    // Each plug-in gets its own GameObject, while BepInEx adds every plug-in as a
                    // component of one shared manager object.
                    GameObject go = new GameObject(info.Metadata.Name);
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    info.Instance = (BaseUnityPlugin)go.AddComponent(types[info.Metadata.GUID]);
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(info.Metadata.GUID);
                    Log.LogError("Error loading [" + info + "] : " + e);
                }
            }
            Log.LogMessage("Chainloader startup complete");
        }

        // Puts a plug-in in the list after the plug-ins it depends on.
        private static void Order(PluginInfo info, List<PluginInfo> found, List<PluginInfo> ordered, HashSet<PluginInfo> visiting)
        {
            if (ordered.Contains(info) || !visiting.Add(info)) return;
            foreach (BepInDependency dep in info.Dependencies)
                foreach (PluginInfo other in found)
                    if (other.Metadata.GUID == dep.DependencyGUID) Order(other, found, ordered, visiting);
            ordered.Add(info);
        }
    }
}
