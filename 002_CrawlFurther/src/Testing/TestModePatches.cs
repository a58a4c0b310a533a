/*
 * Harmony patches that keep test mode from touching the save and let the panel own the mouse. Each
 * class's Prepare reads TestMode.On when patches are applied; if it returns false, Harmony leaves
 * that method unpatched. Each Prefix returns false to skip the game's method or true to let it
 * run. Three of them check TestMode.Active when called, so they stop acting in an online match.
 * The wipe-key block acts whenever the patch is applied, the mouse patch whenever the panel is
 * open, and the AI freeze whenever TestCheats.FreezeAI is set.
 */
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Testing
{
    /// <summary>
    /// Blocks the game's debug keys that would wipe the save.
    /// </summary>
    [HarmonyPatch(typeof(SystemMain), "UpdateDebugKeys")]
    internal static class Patch_TestWipeKeys
    {
        static bool Prepare()
        {
            return TestMode.On;
        }

        static bool Prefix()
        {
            // Only the key presses VanillaDebug reports as wiping are stopped; every other debug
            // key reaches the game's UpdateDebugKeys.
            if (!VanillaDebug.WipeKeyDown()) return true;
            TestMode.Say("That debug key would wipe your save: blocked in test mode");
            return false;
        }
    }

    // While the panel is open the game's own mouse handling is skipped and the cursor
    // stays free and visible.
    [HarmonyPatch(typeof(SystemInput), "UpdateMouseInput")]
    internal static class Patch_TestPanelMouse
    {
        static bool Prepare()
        {
            return TestMode.On;
        }

        static bool Prefix()
        {
            if (!TestPanel.IsOpen) return true;
            // The cursor is unlocked and shown every frame it is skipped, because the game's own
            // handling would otherwise lock or hide it again.
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            return false;
        }
    }

    // With the unlock-all cheat held, nothing reads as locked.
    [HarmonyPatch(typeof(SystemUnlocks), "GetLocked", new System.Type[] { typeof(string) })]
    internal static class Patch_TestUnlocked
    {
        static bool Prepare()
        {
            return TestMode.On;
        }

        static bool Prefix(ref bool __result)
        {
            // Both the cheat and Active are checked, so an online match sees the real lock state
            // even if the cheat is still set.
            if (!TestCheats.UnlockAll || !TestMode.Active) return true;
            __result = false;
            return false;
        }
    }

    /// <summary>
    /// While test mode is Active, the game's OnEntryFound never runs. This overload is chosen by
    /// its player, prefab and string parameters.
    /// </summary>
    [HarmonyPatch(typeof(SystemLibrary), "OnEntryFound",
        new System.Type[] { typeof(PlayerData), typeof(GameObject), typeof(string) })]
    internal static class Patch_TestNoVaultFinds
    {
        static bool Prepare()
        {
            return TestMode.On;
        }

        static bool Prefix()
        {
            return !TestMode.Active;
        }
    }

    // Challenge scores are not recorded while test mode is active.
    [HarmonyPatch(typeof(SystemLibrary), "SetChallengeScore")]
    internal static class Patch_TestNoChallengeScores
    {
        static bool Prepare()
        {
            return TestMode.On;
        }

        static bool Prefix(int score)
        {
            // When SetChallengeScore is skipped, the score only appears in the on-screen message
            // and the log.
            if (!TestMode.Active) return true;
            TestMode.Say("Challenge level " + score + " not recorded: test mode is on");
            return false;
        }
    }

    /// <summary>
    /// While the freeze-AI cheat is held, PlayerAI.Update is skipped for every AI. This check does
    /// not look at Active.
    /// </summary>
    [HarmonyPatch(typeof(PlayerAI), "Update")]
    internal static class Patch_TestFreezeAI
    {
        static bool Prepare()
        {
            return TestMode.On;
        }

        static bool Prefix()
        {
            return !TestCheats.FreezeAI;
        }
    }
}
