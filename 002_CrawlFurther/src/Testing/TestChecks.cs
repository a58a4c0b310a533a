/*
 * Reports through SelfTest every missing dependency of the test panel. It requires the reflected
 * members of the game's debug menu and each entry of TestGame.Hooks, inspects the live SystemDebug
 * instance, confirms each hooked game method carries a Harmony patch owned by this mod, and
 * finally notes how many pages, controls and lists the panel built. Failures are recorded with
 * SelfTest.Bad and never thrown, so one missing member does not stop the remaining checks.
 */
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Diagnostics;
using HarmonyLib;

namespace CrawlFurther.Testing
{
    // Startup-time truth: every game member and hook this panel relies on is verified once, at load,
    // on the self-test page, instead of failing as a silent menu entry mid-session.
    internal static class TestChecks
    {
        internal static void Run()
        {
            // the vanilla debug menu: its members and internals
            Need("SystemDebug.OnDebuggingEnabled", VanillaDebug.OnEnabled);
            Need("SystemDebug.m_enabled", VanillaDebug.EnabledField);
            Need("SystemDebug.m_menuItems", VanillaDebug.ItemsField);
            Need("SystemDebug.m_prefabDebugMenu", VanillaDebug.MenuPrefabField);

            // each game member the panel's controls go through
            foreach (KeyValuePair<string, MemberInfo> kv in TestGame.Hooks()) Need(kv.Key, kv.Value);

            if (!Singleton<SystemDebug>.HasInstance()) SelfTest.Bad("the game has no SystemDebug: its debug menu is unavailable");
            else
            {
                SystemDebug sd = Singleton<SystemDebug>.Get;
                // Checked only when the field was found, so a missing field is reported once, by
                // Need, and not also as a missing prefab.
                if (VanillaDebug.MenuPrefabField != null && VanillaDebug.MenuPrefabField.GetValue(sd) == null)
                    SelfTest.Bad("SystemDebug has no debug menu prefab: Tab + ` will not open anything");
                // Debug mode being off is not reported while TestMode.Online is set.
                if (!SystemDebug.Enabled && !TestMode.Online) SelfTest.Bad("the game's debug mode did not switch on");
                // The list is read as a non-generic ICollection so its element type need not be
                // known; a missing field or another type gives "unreadable" instead of an error.
                System.Collections.ICollection items = VanillaDebug.ItemsField != null ? VanillaDebug.ItemsField.GetValue(sd) as System.Collections.ICollection : null;
                SelfTest.Note("game debug menu: " + (items != null ? items.Count + " items before the first floor" : "unreadable"));
            }

            // the mod's own hooks: found and patched by this mod
            Patched("SystemMain.UpdateDebugKeys", AccessTools.Method(typeof(SystemMain), "UpdateDebugKeys"));
            // The overload is fixed by parameter types so the intended method is chosen; no match
            // yields null, reported as a missing target.
            Patched("SystemUnlocks.GetLocked(string)", AccessTools.Method(typeof(SystemUnlocks), "GetLocked", new[] { typeof(string) }));
            Patched("SystemLibrary.OnEntryFound", AccessTools.Method(typeof(SystemLibrary), "OnEntryFound",
                new[] { typeof(PlayerData), typeof(UnityEngine.GameObject), typeof(string) }));
            Patched("PlayerAI.Update", AccessTools.Method(typeof(PlayerAI), "Update"));
            Patched("PlayerAI.GetMoveRatio", AccessTools.Method(typeof(PlayerAI), "GetMoveRatio"));
            Patched("PlayerAI.GetAttackToStart", AccessTools.Method(typeof(PlayerAI), "GetAttackToStart"));
            Patched("Bot.Update", AccessTools.Method(typeof(Bot), "Update"));
            Patched("PlayerBotData.GetInputMove", AccessTools.Method(typeof(PlayerBotData), "GetInputMove"));

            if (!TestPanel.Exists) SelfTest.Bad("the test panel object was not created");

            int controls = 0, dataLists = 0;
            // Totals are summed over all sections for the note below.
            foreach (TestSection s in TestMode.Sections) { controls += s.Controls.Count; dataLists += s.Lists.Count; }
            SelfTest.Note("test panel: " + TestMode.Sections.Count + " pages, " + controls + " controls, " + dataLists
                + " lists; key " + TestMode.PanelKey);
        }

        private static void Need(string what, MemberInfo m) { if (m == null) SelfTest.Bad("test mode: game member not found: " + what); }

        private static void Patched(string what, System.Reflection.MethodBase target)
        {
            if (target == null)
            {
                SelfTest.Bad("test mode: hook target not found: " + what);
                return;
            }
            // An unpatched method gives null, and a method patched only under other Harmony ids
            // also counts as not patched, because just this mod's id is accepted.
            Patches info = Harmony.GetPatchInfo(target);
            bool owned = false;
            if (info != null)
                foreach (string owner in info.Owners) if (owner == "com.valtalin.crawlfurther.core") owned = true;
            if (!owned) SelfTest.Bad("test mode: " + what + " is not patched");
        }
    }
}
