/*
 * Harmony prefix on MenuStateMachine.Update. It skips the original update for a player's menu
 * while that player's panel input is blocked, or while their origin picker is open or was
 * cancelled within the last frame. Otherwise the original runs.
 */
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Heroes
{
    [HarmonyPatch(typeof(MenuStateMachine), "Update")]
    static class Patch_MenuStateMachineUpdate
    {
        static readonly AccessTools.FieldRef<MenuStateMachine, int> s_machineId =
            AccessTools.FieldRefAccess<MenuStateMachine, int>("m_playerId");
        static readonly AccessTools.FieldRef<MenuDeitySelectPlayer, int> s_panelId =
            AccessTools.FieldRefAccess<MenuDeitySelectPlayer, int>("m_playerId");

        static bool Prefix(MenuStateMachine __instance)
        {
            // Fast path: with no live pickers and no panel input, nothing can block the update.
            if (OriginPicker.Live.Count == 0 && !CrawlFurther.Gods.PanelInput.Any)
                return true;
            int pid;
            // If the id field can't be read, the original update runs.
            try { pid = s_machineId(__instance); } catch { return true; }
            if (pid < 0) return true;        // not a panel
            if (CrawlFurther.Gods.PanelInput.Blocked(pid)) return false;
            foreach (OriginPicker picker in OriginPicker.Live)
            {
                if (picker == null) continue;
                MenuDeitySelectPlayer owner = picker.GetComponent<MenuDeitySelectPlayer>();
                if (owner == null || s_panelId(owner) != pid) continue;
                // The frame check also skips the update on the frame of CancelFrame and the one
                // after it.
                if (picker.IsOpen || Time.frameCount - picker.CancelFrame <= 1) return false;
            }
            return true;
        }
    }
}
