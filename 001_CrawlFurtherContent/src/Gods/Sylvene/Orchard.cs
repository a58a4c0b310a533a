/*
 * Holds the kit's static state: when the hero's dust mark expires and the last furrow id handed
 * out. Dust only ever extends the expiry and refreshes the hero's indicator. Plant spawns a seed
 * template at the point ModUtil.SafePoint picks and returns its SeedFx. The furrow helpers replant
 * or burst each registered seed with a matching furrow id. PodBurst forwards to MotherFeed.Fed
 * only with the hero within 26 units, and Later defers an action by one frame.
 */
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // shared state of the kit: the hero's dust mark, seed planting and furrows
    public static class Orchard {
        public const float OnHero = 26.0f;
        public const float DustedRadius = 40.0f;

        static float s_dustUntil;
        /// <summary>
        /// Starts at 0 and NewFurrow pre-increments, so the first id is 1 and 0 stays free to mean
        /// no furrow.
        /// </summary>
        static int s_furrow;

        /// <summary>
        /// False when no hero exists, even inside the dust window.
        /// </summary>
        public static bool HeroDusted { get { return Time.time < s_dustUntil && Util.ModUtil.Hero() != null; } }

        public static void Dust(float seconds) {
            // Max keeps a longer dust running: dusting for 5 s with 8 s left still leaves 8 s.
            s_dustUntil = Mathf.Max(s_dustUntil, Time.time + seconds);
            var hero = Util.ModUtil.Hero();
            if (hero != null && SylveneFx.DustInd != null) ModInd.Set(hero, SylveneFx.DustInd, true, s_dustUntil - Time.time);
        }

        public static SeedFx Plant(GameObject template, Vector2 from, Vector2 at, DamageSource src) {
            if (template == null) return null;
            var go = FxFactory.SpawnOwned(template, Util.ModUtil.SafePoint(from, at, 3f), src);
            // Returns null when the template is missing, the spawn fails or the object has no
            // SeedFx.
            return go != null ? go.GetComponent<SeedFx>() : null;
        }

        // a fresh furrow id
        public static int NewFurrow() { return ++s_furrow; }

        // replants every seed of one furrow
        public static void RipenTogether(int furrow) {
            // Id 0 is the no-furrow value, so it is ignored.
            if (furrow == 0) return;
            foreach (var s in Registered<SeedFx>.Snapshot())
                if (s != null && s.furrow == furrow) s.Replant();
        }

        // bursts every live seed of one furrow, then the furrow withers
        public static void BurstFurrow(int furrow) {
            foreach (var s in Registered<SeedFx>.Snapshot())
                if (s != null && s.isActiveAndEnabled && s.furrow == furrow) s.Burst();
            Furrow.Wither(furrow);
        }

        // a pod burst feeds the Mother only when the hero is near it
        public static void PodBurst(Vector2 at) {
            var hero = Util.ModUtil.Hero();
            // Compares squared distances: a burst 20 units from the hero feeds the Mothers, one 30
            // units away does not.
            if (hero == null || ((Vector2)hero.transform.position - at).sqrMagnitude > 26f * 26f) return;
            MotherFeed.Fed(at);
        }

        // runs an action one frame later on the plugin's coroutine runner
        public static void Later(System.Action act) {
            if (act != null && Plugin.I != null) Plugin.I.StartCoroutine(NextFrame(act));
        }
        static System.Collections.IEnumerator NextFrame(System.Action act) {
            yield return null;
            // Skips the action if a deload started during the wait, and logs any exception instead
            // of letting it escape the coroutine.
            if (SystemMain.GetDeloadInProgress()) yield break;
            try { act(); } catch (System.Exception e) { Plugin.Log.LogError("Sylvene: " + e); }
        }
    }
}
