/*
 * Harmony patches that tie the keyboard ghost rows to MenuKeyboards and MenuOptions. They add the
 * rows when the page is enabled and redraw them after the page sets its text. They reset ghost
 * bindings alongside the page's keyboard reset, key selection and the options page's control
 * reset. Each patch catches and logs its own exceptions, and none returns a value, so the game's
 * method always runs.
 */
using System;
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Ghosts
{
    /// Adds the ghost button rows to the keyboards page (see
    /// GhostKeyboardRows) and ties them to the page's resets.
    [HarmonyPatch(typeof(MenuKeyboards), "OnEnable")]
    internal static class Patch_GhostKeyboardRowsAdd
    {
        static void Prefix(MenuKeyboards __instance)
        {
            // As a prefix, this runs before the original OnEnable; Ensure adds nothing once the
            // menu reports m_initialised.
            try { GhostKeyboardRows.Ensure(__instance); }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button rows (keyboards): " + e.Message);
            }
        }
    }

    [HarmonyPatch(typeof(MenuKeyboards), "InitMenuText")]
    internal static class Patch_GhostKeyboardRowsText
    {
        static void Postfix(MenuKeyboards __instance)
        {
            try
            {
                // Runs after the page writes its own text, so the ghost rows get their text last.
                GhostControls.Changed();
                var rows = ((UnityEngine.Component)__instance).GetComponent<GhostKeyboardRows>();
                if (rows != null) rows.Refresh();
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button rows text (keyboards): " + e.Message);
            }
        }
    }

    [HarmonyPatch(typeof(MenuKeyboards), "MsgReset")]
    internal static class Patch_GhostKeyboardsReset
    {
        static void Prefix()
        {
            try
            {
                // Called before the page's own reset runs.
                GhostControls.Watch();
                GhostControls.ResetKeyboards();
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button reset (keyboards): " + e.Message);
            }
        }
    }

    [HarmonyPatch(typeof(MenuKeyboards), "OnKeysSelected")]
    internal static class Patch_GhostKeyboardsKeys
    {
        /// <summary>
        /// Harmony binds i by name to the original's parameter; keyboard i is controller 4+i, as in
        /// GhostKeyboardRows.
        /// </summary>
        static void Prefix(int i)
        {
            try
            {
                int cid = 4 + i;
                GhostControls.Watch();
                // The ghost binding is reset only when SystemInput already has a binding for that
                // controller, checked before the original runs.
                if (Singleton<SystemInput>.Get.GetControllerHasBinding(
                        (eController)cid))
                    GhostControls.Reset(cid);
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button keys (keyboards): " + e.Message);
            }
        }
    }

    /// The options page's "Reset Controls" also resets every ghost binding.
    [HarmonyPatch(typeof(MenuOptions), "MsgResetControls")]
    internal static class Patch_GhostResetAll
    {
        static void Postfix()
        {
            try
            {
                // Runs after the options page's reset, then marks a change.
                GhostControls.ResetAll();
                GhostControls.Changed();
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button reset (options): " + e.Message);
            }
        }
    }
}
