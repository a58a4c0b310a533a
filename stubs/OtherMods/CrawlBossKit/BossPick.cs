// Stand-in for another mod: the boss kit's part in the game's boss choice. Each enabled, built kit boss is drawn by
// its weight against the game's own pick, which weighs 1.
using HarmonyLib;
using UnityEngine;

namespace BossKit
{
    [HarmonyPatch(typeof(SystemGame), "CalcNextBoss")]
    internal static class BossPick
    {
        private static void Postfix(ref Boss __result)
        {
            float total = 1f;
            foreach (KitBoss b in Kit.Bosses)
                if (b.Ready && b.Enabled.Value)
                    total += b.Weight.Value;
            if (total == 1f)
                return;
            float r = Random.value * total;
            foreach (KitBoss b in Kit.Bosses)
                if (b.Ready && b.Enabled.Value && (r -= b.Weight.Value) < 0f)
                {
                    __result = b.Template;
                    return;
                }
        }
    }
}
