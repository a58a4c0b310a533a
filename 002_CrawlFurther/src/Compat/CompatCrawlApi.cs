/*
 * Detects CrawlAPI once through BepInEx's plugin table and reads its list of added gods by
 * reflection. A Harmony prefix, applied only while CrawlAPI is present, takes over parts of the
 * god select panel's Update. Each frame the prefix hands the panel to PanelUpdate, which finds the
 * Custom entry by its message string and remembers the last selection per panel. It then either
 * redraws the panel itself and skips the original Update, or lets the original run. SelfCheck
 * reports whether the reflected members and the prefix were found.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Gods;
using CrawlFurther.Util;

namespace CrawlFurther.Compat
{
    /// <summary>
    /// Compatibility with CrawlAPI: its god select adds a Custom entry to the menu that opens
    /// CrawlAPI's own list of the gods other mods added. This keeps the god select panel right
    /// while that entry or the entries around it are selected.
    /// </summary>
    public static class CompatCrawlApi
    {
        public const string Guid = "org.anumania.plugins.crawlapi";
        public const string CustomMessage = "MsgOnSelectModDeities";

        /// <summary>
        /// Reflected game members that stay null if a name is not found; SelfCheck reports each one
        /// that is missing.
        /// </summary>
        private static readonly FieldInfo f_message = AccessTools.Field(typeof(MenuTextMenuItem), "m_message");
        /// <summary>
        /// Last selected index per panel, keyed by the panel's instance id, so each panel tracks
        /// its own selection changes.
        /// </summary>
        private static readonly Dictionary<int, int> s_lastSel = new Dictionary<int, int>();
        private static readonly MethodInfo m_setTrials = AccessTools.Method(typeof(MenuDeitySelectPlayer), "SetTrialsDeity");
        private static readonly MethodInfo m_setDeity = AccessTools.Method(typeof(MenuDeitySelectPlayer), "SetDeity");

        /// <summary>
        /// Set before the lookup runs, so detection happens only once even when it fails or throws.
        /// </summary>
        private static bool s_resolved;
        private static Assembly s_asm;
        private static FieldInfo f_customDeities;

        /// <summary>True if CrawlAPI is loaded and running.</summary>
        public static bool Present
        {
            get { Resolve(); return s_asm != null; }
        }

        private static void Resolve()
        {
            if (s_resolved)
                return;
            s_resolved = true;
            try
            {
                BepInEx.PluginInfo info;
                // A registered but never instantiated plugin leaves s_asm null, so Present stays
                // false.
                if (!Chainloader.PluginInfos.TryGetValue(Guid, out info) || info == null || info.Instance == null)
                    return;
                s_asm = info.Instance.GetType().Assembly;
                Type api = s_asm.GetType("CrawlAPI.DeityAPI", false);
                // A missing DeityAPI type or field only leaves f_customDeities null, and
                // CustomDeities then returns an empty list.
                f_customDeities = api != null ? api.GetField("customDeities", BindingFlags.Public | BindingFlags.Static) : null;
                FurtherCore.Log.LogInfo("CrawlAPI " + info.Metadata.Version + " detected: god select compatibility on");
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("CrawlAPI compat: " + e.Message);
            }
        }

        /// <summary>The gods CrawlAPI has been given by other mods.</summary>
        public static List<Deity> CustomDeities
        {
            get
            {
                Resolve();
                try
                {
                    List<Deity> d = f_customDeities != null ? f_customDeities.GetValue(null) as List<Deity> : null;
                    // Returns CrawlAPI's own list object when it can be read, otherwise a new
                    // empty list, so callers never get null.
                    return d != null ? d : new List<Deity>();
                }
                catch
                {
                    return new List<Deity>();
                }
            }
        }

        /// <summary>Where the Custom entry is on menu, -1 if it is not there.</summary>
        public static int CustomIndex(MenuTextMenu menu)
        {
            List<MenuTextMenuItem> items = R.Get<List<MenuTextMenuItem>>(menu, "m_items");
            // Items are matched by their message string, not by position. Searching from the end
            // means the last matching item's index wins.
            for (int i = items.Count - 1; i >= 0; --i)
                if (items[i] != null && f_message.GetValue(items[i]) as string == CustomMessage)
                    return i;
            return -1;
        }

        /// <summary>
        /// Updates the panel for the Custom entry, the Trials entry and the god just before
        /// Custom; leaves the Trials sub-menu and all other entries to the original Update.
        /// Returns whether the original Update is still wanted.
        /// </summary>
        internal static bool PanelUpdate(MenuDeitySelectPlayer panel)
        {
            MenuTextMenu trialsMenu = R.Get<MenuTextMenu>(panel, "m_menuTrials");
            // While the Trials sub-menu is shown, everything is left to the original Update.
            if (trialsMenu != null && trialsMenu.gameObject.activeSelf)
                return true;
            MenuTextMenu menu = R.Get<MenuTextMenu>(panel, "m_menu");
            GodGrid grid = GodGrid.Of(panel);
            if (menu == null || grid == null)
                return true;
            int sel = menu.GetSelectedId();
            int count = menu.GetItemCount();
            int customIdx = CustomIndex(menu);
            int instId = panel.GetInstanceID();
            int last;
            // fresh is true on the panel's first Update or when the selection differs from the
            // last frame's; it limits the reset on entering Custom to once.
            bool fresh = !s_lastSel.TryGetValue(instId, out last) || last != sel;
            s_lastSel[instId] = sel;
            bool open = menu.gameObject.activeInHierarchy;

            // Custom has no god to show: the god and item type are reset once on arrival and the
            // arrows kept in step. The original Update is skipped every frame, even while the menu
            // is hidden.
            if (sel == customIdx)
            {
                if (fresh && open)
                    ResetPanel(panel);
                if (open)
                    Arrows(panel, menu);
                return false;
            }
            // Any other entry past Trials also skips the original, whether or not the menu is
            // open.
            if (sel > grid.TrialsIndex)
                return false;
            // From here the entries are Trials or earlier, and with the menu hidden the original
            // handles them.
            if (!open)
                return true;
            if (sel == grid.TrialsIndex)
            {
                m_setTrials.Invoke(panel, null);
                Arrows(panel, menu);
                return false;
            }
            // The second-to-last item is the god just before Custom. For example, with 7 items and
            // sel 5, SetDeity gets SystemDeity.GetDeity(4). Requiring sel > 0 keeps GetDeity from
            // ever receiving -1.
            if (sel > 0 && sel == count - 2)
            {
                m_setDeity.Invoke(panel, new object[] { SystemDeity.GetDeity(sel - 1), true });
                Arrows(panel, menu);
                return false;
            }
            return true;
        }

        private static void ResetPanel(MenuDeitySelectPlayer panel)
        {
            R.Set(panel, "m_deity", null);
            FieldInfo typ = AccessTools.Field(typeof(MenuDeitySelectPlayer), "m_selectedItemType");
            // The enum type is taken from the field itself, so Enum.ToObject can store 0 without
            // naming the game's enum here.
            typ.SetValue(panel, Enum.ToObject(typ.FieldType, 0));
        }

        private static void Arrows(MenuDeitySelectPlayer panel, MenuTextMenu menu)
        {
            GameObject l = R.Get<GameObject>(panel, "m_arrowL");
            GameObject r = R.Get<GameObject>(panel, "m_arrowR");
            // Each arrow shows only while the menu has a column on that side.
            if (l != null)
                l.SetActive(menu.HasPrevColumn());
            if (r != null)
                r.SetActive(menu.HasNextColumn());
        }

        public static void SelfCheck(Action<string> bad, Action<string> note)
        {
            Resolve();
            if (s_asm == null)
            {
                note("CrawlAPI not installed: nothing to check");
                return;
            }
            note("CrawlAPI found (" + s_asm.GetName().Name + "), " + CustomDeities.Count + " custom deities");
            // Each missing reflected member is a separate problem; the prefix check then looks for
            // a prefix declared by Patch_CrawlApiDeityUpdate on Update.
            if (f_customDeities == null)
                bad("CrawlAPI.DeityAPI.customDeities not found: its gods cannot be listed");
            if (f_message == null)
                bad("MenuTextMenuItem.m_message not found: the Custom entry cannot be recognised");
            if (m_setTrials == null || m_setDeity == null)
                bad("MenuDeitySelectPlayer.SetTrialsDeity / SetDeity not found");
            MethodInfo upd = AccessTools.Method(typeof(MenuDeitySelectPlayer), "Update");
            Patches p = upd != null ? HarmonyLib.Harmony.GetPatchInfo(upd) : null;
            bool patched = false;
            if (p != null)
                foreach (Patch pre in p.Prefixes)
                    if (pre.PatchMethod.DeclaringType == typeof(Patch_CrawlApiDeityUpdate))
                        patched = true;
            if (!patched)
                bad("the god select Update prefix for CrawlAPI is not in");
            note("  check by hand: the Custom entry is the last pip and shows \"Custom\"; Trials and the god before it read right;");
            note("  confirming Custom opens CrawlAPI's list and picking a god there starts with it");
        }
    }

    /// <summary>
    /// God select Update, applied only when CrawlAPI is present. Respects another prefix that
    /// already skipped the original.
    /// </summary>
    [HarmonyPatch(typeof(MenuDeitySelectPlayer), "Update")]
    internal static class Patch_CrawlApiDeityUpdate
    {
        /// <summary>
        /// Harmony calls Prepare before applying the class, and false leaves the god select Update
        /// unpatched when CrawlAPI is absent.
        /// </summary>
        private static bool Prepare()
        {
            return CompatCrawlApi.Present;
        }

        private static bool Prefix(MenuDeitySelectPlayer __instance, bool __runOriginal)
        {
            // __runOriginal is false when an earlier prefix already skipped the original;
            // returning false keeps it skipped and leaves this panel logic out.
            if (!__runOriginal)
                return false;
            try
            {
                return CompatCrawlApi.PanelUpdate(__instance);
            }
            catch (Exception e)
            {
                // On any error the original Update runs, so the panel falls back to the game's own
                // behaviour.
                FurtherCore.Log.LogWarning("CrawlAPI god select: " + e.Message);
                return true;
            }
        }
    }
}
