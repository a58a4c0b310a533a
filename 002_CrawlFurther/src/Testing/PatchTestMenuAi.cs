/*
 * Harmony patches that, while the FreezeAI cheat is on, stop AI players from moving or starting
 * attacks and skip bot updates. Each Prepare returns TestMode.On, so outside test mode none is
 * applied; inside it, the flag is read on every call and can be toggled live.
 */
using HarmonyLib;

namespace CrawlFurther.Testing
{
    [HarmonyPatch(typeof(PlayerAI), "GetMoveRatio")]
    internal static class Patch_TestFreezeAIMove
    {
        private static bool Prepare() { return TestMode.On; }

        private static void Postfix(ref float __result)
        {
            // A zero move ratio holds the AI in place.
            if (TestCheats.FreezeAI)
                __result = 0f;
        }
    }

    [HarmonyPatch(typeof(PlayerAI), "GetAttackToStart")]
    internal static class Patch_TestFreezeAIAttack
    {
        private static bool Prepare() { return TestMode.On; }

        private static void Postfix(ref int __result)
        {
            // Replaces the chosen attack with -1.
            if (TestCheats.FreezeAI)
                __result = -1;
        }
    }

    [HarmonyPatch(typeof(Bot), "Update")]
    internal static class Patch_TestFreezeBot
    {
        private static bool Prepare() { return TestMode.On; }

        private static bool Prefix()
        {
            // Returning false skips the original Update while the freeze is on.
            return !TestCheats.FreezeAI;
        }
    }

    [HarmonyPatch(typeof(PlayerBotData), "GetInputMove")]
    internal static class Patch_TestFreezeBotMove
    {
        private static bool Prepare() { return TestMode.On; }

        private static void Postfix(ref UnityEngine.Vector2 __result)
        {
            if (TestCheats.FreezeAI)
                __result = UnityEngine.Vector2.zero;
        }
    }
}
