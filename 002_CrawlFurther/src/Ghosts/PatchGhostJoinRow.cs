using System;
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Ghosts
{
    /// Adds the ghost button row to the join menu's "Controls" page
    /// (see GhostJoinRow). A failure leaves the page as it was.
    [HarmonyPatch(typeof(MenuJoinOptions), "OnEnable")]
    internal static class Patch_GhostJoinRowAdd
    {
        static void Prefix(MenuJoinOptions __instance)
        {
            try
            {
                GhostJoinRow.Ensure(__instance);
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button row (join): " + e.Message);
            }
        }
    }

    /// When the row asked for the "InputBinding" state, the ghost button is
    /// listened for instead of the game's own binding. Any other entry into
    /// "InputBinding" starts watching for binding changes.
    [HarmonyPatch(typeof(MenuJoinOptions), "OnEnterState")]
    internal static class Patch_GhostJoinListen
    {
        static bool Prefix(MenuJoinOptions __instance)
        {
            try
            {
                var row = ((UnityEngine.Component)__instance).GetComponent<GhostJoinRow>();
                var states = R.Get<MenuStateMachine>(__instance, "m_states");
                if (row == null || states == null) return true;
                bool now = states.GetStateName() == "InputBinding";
                if (now && row.m_pending)
                {
                    row.m_pending = false;
                    row.Listen();
                    return false;
                }
                row.m_pending = false;
                if (now) GhostControls.Watch();
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button listen (join): " + e.Message);
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(MenuJoinOptions), "UpdateItemTextControls")]
    internal static class Patch_GhostJoinRowText
    {
        static void Postfix(MenuJoinOptions __instance)
        {
            try
            {
                var row = ((UnityEngine.Component)__instance).GetComponent<GhostJoinRow>();
                if (row != null) row.Refresh();
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button row text (join): " + e.Message);
            }
        }
    }

    /// The page's controls reset also resets the player's ghost button.
    [HarmonyPatch(typeof(MenuJoinOptions), "MsgControlsReset")]
    internal static class Patch_GhostJoinReset
    {
        static void Prefix()
        {
            try { GhostControls.Watch(); } catch { }
        }

        static void Postfix(MenuJoinOptions __instance)
        {
            try
            {
                var p = SystemPlayers.GetPlayer(R.Get<int>(__instance, "m_playerId"));
                if (p != null) GhostControls.Reset((int)p.ControllerId);
                GhostControls.Changed();
                var row = ((UnityEngine.Component)__instance).GetComponent<GhostJoinRow>();
                if (row != null) row.Refresh();
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button reset (join): " + e.Message);
            }
        }
    }

    /// After a redefine that moved the ghost button and left the page on
    /// "Options", the page goes back to "Controls" with the row selected;
    /// otherwise the row is just refreshed.
    [HarmonyPatch(typeof(MenuJoinOptions), "OnControlsRedefineComplete")]
    internal static class Patch_GhostJoinAfterRedefine
    {
        static void Postfix(MenuJoinOptions __instance)
        {
            try
            {
                GhostControls.Changed();
                var row = ((UnityEngine.Component)__instance).GetComponent<GhostJoinRow>();
                var states = R.Get<MenuStateMachine>(__instance, "m_states");
                var p = SystemPlayers.GetPlayer(R.Get<int>(__instance, "m_playerId"));
                if (row == null || states == null || p == null) return;
                if (GhostControls.Moved((int)p.ControllerId)
                    && states.GetStateName() == "Options") row.ShowMoved();
                else row.Refresh();
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Ghost button after redefine (join): " + e.Message);
            }
        }
    }
}
