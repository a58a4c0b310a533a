using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Testing
{
    /// <summary>
    /// Readable names for prefabs: the library's display name when it has one, otherwise
    /// the prefab name without Unity's "(Clone)" suffix and without a "Mod" prefix.
    /// </summary>
    internal static class TestNames
    {
        static Dictionary<GameObject, string> s_names;
        static int s_count = -1;

        internal static string Of(GameObject prefab)
        {
            if (prefab == null) return "(none)";
            Build();
            string name;
            if (s_names.TryGetValue(prefab, out name) && !string.IsNullOrEmpty(name)) return name;
            return Plain(prefab.name);
        }

        internal static string Plain(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return "(none)";
            // Spawned objects carry Unity's "(Clone)" suffix.
            int clone = prefabName.IndexOf("(Clone)");
            if (clone >= 0) prefabName = prefabName.Substring(0, clone).Trim();
            if (prefabName.StartsWith("Mod") && prefabName.Length > 3 && char.IsUpper(prefabName[3]))
                prefabName = prefabName.Substring(3);
            return prefabName;
        }

        // The library can still grow after the first lookup: start empty, and rebuild
        // the names when the library's counts change.
        static void Build()
        {
            if (!Singleton<SystemLibrary>.HasInstance())
            {
                if (s_names == null) s_names = new Dictionary<GameObject, string>();
                return;
            }
            int count = SystemLibrary.GetMonsters().Count + SystemLibrary.GetItems().Count
                        + SystemLibrary.GetWeapons().Count;
            if (s_names != null && count == s_count) return;
            s_count = count;

            s_names = new Dictionary<GameObject, string>();
            foreach (SystemLibrary.LibraryEntryMonster e in SystemLibrary.GetMonsters()) Add(e);
            foreach (SystemLibrary.LibraryEntry e in SystemLibrary.GetItems()) Add(e);
            foreach (SystemLibrary.LibraryEntry e in SystemLibrary.GetWeapons())
                if (string.IsNullOrEmpty(e.m_type)) Add(e);
        }

        static void Add(SystemLibrary.LibraryEntry e)
        {
            if (e == null || e.m_prefab == null || string.IsNullOrEmpty(e.m_name)
                || s_names.ContainsKey(e.m_prefab)) return;
            s_names[e.m_prefab] = e.m_name;
        }
    }
}
