/*
 * Trades the hero's position with the nearest living, non-boss, low-health enemy within 140 units
 * and dizzies it. Update acts once on its first frame and latches m_done, so a pooled instance
 * fires again each time it is re-enabled.
 */
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Content.Gods.Umbrael;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Items {
    /// <summary>
    /// Shadow token “Swap” FX: trades places with a red-skull (weak) enemy closest to the hero and
    /// applies Dizzy.
    /// </summary>
    public class SwapTokenFx : MonoBehaviour {
        private bool m_done;

        private void OnEnable() => m_done = false;

        private void Update() {
            if (m_done) return;
            m_done = true;
            GameObject hero = ModUtil.Hero();
            if (hero == null) return;

            Vector2 hp = hero.transform.position;
            Player victim = null;
            // Squared distances are compared, e.g. an enemy 100 units away gives 10000, under the
            // 19600 limit, so it qualifies.
            float best = 140f * 140f;
            foreach (Player p in Object.FindObjectsOfType<Player>()) {
                if (p == null || p.gameObject == hero || R.Get<bool>(p, "m_isGhost")) continue;
                if (p.GetComponentInParent<Boss>() != null) continue; // bosses unaffected
                Health hh = p.GetComponent<Health>();
                // Enemies with more than 30 max health are excluded.
                if (hh == null || !hh.IsAlive() || hh.GetHealthMax() > 30f) continue; // red-skull only
                float d2 = ((Vector2)p.transform.position - hp).sqrMagnitude;
                if (d2 < best) { best = d2; victim = p; }
            }
            if (victim == null) return;

            Vector2 mp = victim.transform.position;
            GameObject flash = ItemPack2.SwapFlash ?? UmbraelFx.SwapFlash;
            if (flash != null) { SystemPool.Spawn(flash, hp); SystemPool.Spawn(flash, mp); }
            // The victim moves to the hero's old spot and the hero moves to the victim's position
            // saved in mp.
            ModUtil.Teleport(victim.gameObject, hp);
            ModUtil.Teleport(hero, mp);
            Status dz = FxFactory.GetStatus("StatusDizzy");
            if (dz != null) victim.AddStatus(dz, ModUtil.HeroSource(), "modshadowswap");
        }
    }
}
