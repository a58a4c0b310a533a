/*
 * Rescans whether the body's Feet are in brine every 0.15 seconds while it is Alive. When the
 * result changes, it flips Gripping and switches the stance to GripIdle or clears it. A Harmony
 * prefix on Player.Knockback reads Gripping and Alive to set knockbackMultiplier to zero.
 */
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    // While the body stands in brine it grips, and a gripping body takes
    // no knockback.
    public class UrchinGrip : BelBehaviour
    {
        public static exSpriteAnimClip GripIdle;

        public bool Gripping { get; private set; }

        private float m_scan;

        protected override void OnEnable()
        {
            base.OnEnable();
            Gripping = false;
            m_scan = 0f;
        }

        private void Update()
        {
            if (!Alive) { return; }
            m_scan -= Time.deltaTime;
            if (m_scan > 0f) { return; }
            m_scan = 0.15f;

            bool inSea = BelWater.InBrine(Feet);
            // The stance is touched only when the gripping state changes.
            if (inSea == Gripping) { return; }
            Gripping = inSea;
            SetStance(inSea ? GripIdle : null, null);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(global::Player), "Knockback")]
    internal static class Patch_BelMoraGrip
    {
        private static void Prefix(global::Player __instance,
                                   ref float knockbackMultiplier)
        {
            // Players without UrchinGrip pass through with their multiplier unchanged.
            UrchinGrip g = __instance != null
                ? __instance.GetComponent<UrchinGrip>() : null;
            if (g != null && g.Alive && g.Gripping) { knockbackMultiplier = 0f; }
        }
    }
}
