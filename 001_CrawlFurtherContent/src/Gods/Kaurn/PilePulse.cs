/*
 * Every Every seconds while alive, the unit sends a bead along each of its non-hero conduction
 * links, from its own end to the other. Each bead travels in Run seconds and hurts the hero
 * whenever the hero is near its interpolated feet point. KrnSurge runs a separate coroutine that
 * draws a white arc over every valid link for FlashTime and hits the hero at most once. Beads and
 * flash chains are pooled objects, and OnDisable despawns them.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// The pile person's Pile Pulse action. Two voices:
    /// - Every two seconds, from its own head down each wire it grounds: a pulse of light
    ///   runs to every other pile fixture. It hurts only what the beads pass over.
    ///   The beads are the reading: you can see which pile is still up.
    /// - On Surge: every link flashes at once, and the hero is hit once if standing on one.
    /// </summary>
    public class PilePulse : KaurnBehaviour
    {
        public const float Every = 2f;
        public const float Run = 0.45f;
        public const float BeadDamage = 0.8f;
        public const float BeadDist = 7f;
        public const float FlashTime = 0.3f;
        public const float FlashDamage = 1f;
        public const float Touch = 6f;

        /// <summary>
        /// from is always this unit's end of the link and to is the far end; t runs from 0 to 1
        /// over Run seconds.
        /// </summary>
        private class Bead
        {
            public KaurnConduction.End from, to;
            public float t;
            public GameObject vis;
        }

        private readonly List<Bead> m_beads = new List<Bead>();
        private readonly List<List<GameObject>> m_flash = new List<List<GameObject>>();
        private float m_next;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_next = Every;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Only visuals that are still active are despawned, so objects already reclaimed
            // elsewhere are not despawned twice.
            foreach (var b in m_beads)
                if (b.vis != null && b.vis.activeInHierarchy) SystemPool.Despawn(b.vis);
            m_beads.Clear();
            ClearFlash();
        }

        private void ClearFlash()
        {
            // m_flash holds one chain per link index from the surge, so each chain is cleared
            // before the outer list is emptied.
            foreach (var chain in m_flash) KaurnFx.Clear(chain, 0);
            m_flash.Clear();
        }

        private void Update()
        {
            // While dead, beads neither advance nor expire; they hold their positions until the
            // unit is disabled.
            if (!Alive) return;
            m_next -= Time.deltaTime;
            if (m_next <= 0f)
            {
                // The timer resets to the full interval, so any overshoot from a long frame is
                // dropped.
                m_next = Every;
                if (KaurnFx.PileTick != null)
                    SystemPool.Spawn(KaurnFx.PileTick, (Vector3)(Unit.Top + new Vector2(0f, 4f)));
                foreach (var l in KaurnConduction.LinksOf(Unit))
                {
                    if (l.ToHero) continue;
                    // If this unit is the link's a side, from is a; otherwise from is b.
                    var b = new Bead { from = l.a.c == Unit ? l.a : l.b, to = l.Other(Unit) };
                    if (KaurnFx.Bead != null) b.vis = SystemPool.Spawn(KaurnFx.Bead, (Vector3)b.from.Top);
                    m_beads.Add(b);
                }
            }

            GameObject hero = ModUtil.Hero();
            // Iterating backwards lets RemoveAt drop a finished bead without skipping the next
            // one.
            for (int i = m_beads.Count - 1; i >= 0; i--)
            {
                Bead b = m_beads[i];
                // Dividing by Run makes t reach 1 after 0.45 s; at 60 fps that is about 0.037 per
                // frame, or roughly 27 frames.
                b.t += Time.deltaTime / Run;
                // A bead whose far end becomes invalid is removed early rather than running into a
                // missing fixture.
                if (b.t >= 1f || !b.to.Valid)
                {
                    if (b.vis != null && b.vis.activeInHierarchy) SystemPool.Despawn(b.vis);
                    m_beads.RemoveAt(i);
                    continue;
                }
                Vector2 p = Vector2.Lerp(b.from.Top, b.to.Top, b.t);
                if (b.vis != null) b.vis.transform.position = new Vector3(p.x, p.y, b.vis.transform.position.z);

                // The visual rides between the Top points, but the hurt check uses the Feet line.
                // There is no per-bead hit flag, so the check runs on every frame the hero is
                // within 7 units (squared 49).
                Vector2 fp = Vector2.Lerp(b.from.Feet, b.to.Feet, b.t);
                if (hero != null && ((Vector2)hero.transform.position - fp).sqrMagnitude < BeadDist * BeadDist)
                    KaurnConduction.HurtHero(BeadDamage, Own, fp);
            }
        }

        /// <summary>Surge signal body: every link at once plus the hit flash.</summary>
        public void KrnSurge()
        {
            StartCoroutine(Surge());
        }

        private IEnumerator Surge()
        {
            // The link list is taken once, so links formed during the flash are not drawn.
            var links = KaurnConduction.LinksOf(Unit);
            GameObject hero = ModUtil.Hero();
            bool hit = false;
            float t = 0f;
            while (t < FlashTime && Alive)
            {
                t += Time.deltaTime;
                for (int i = 0; i < links.Count; i++)
                {
                    KaurnConduction.Link l = links[i];
                    // Invalid links are skipped but keep their index, so m_flash[i] stays matched
                    // to links[i].
                    if (!l.a.Valid || !l.b.Valid) continue;
                    while (m_flash.Count <= i) m_flash.Add(new List<GameObject>());
                    KaurnFx.Chain(m_flash[i], KaurnFx.ArcWhite, l.a.Top, l.b.Top, 12);

                    float s;
                    // hit is shared across all links and frames, so one surge damages the hero at
                    // most once. s from SegDist must lie strictly between 0.1 and 0.9.
                    if (!hit && hero != null && !l.ToHero
                        && KaurnFx.SegDist(hero.transform.position, l.a.Feet, l.b.Feet, out s) < Touch
                        && s > 0.1f && s < 0.9f)
                    {
                        hit = true;
                        Health h = hero.GetComponent<Health>();
                        // The knockback points from this unit to the hero; when they are within
                        // 0.1 units (squared 0.01), it falls back to Vector2.right.
                        Vector2 force = (Vector2)hero.transform.position - Me;
                        if (h != null && h.IsAlive())
                            h.Damage(new DamageInfo(FlashDamage, 0.4f, 0f,
                                force.sqrMagnitude > 0.01f ? force.normalized : Vector2.right, Own), false);
                        if (KaurnFx.HitFx != null)
                            SystemPool.Spawn(KaurnFx.HitFx, (Vector3)KaurnFx.HeroChest(hero));
                    }
                }
                yield return null;
            }
            // The chains are cleared both when the flash ends and when death cuts the loop short.
            ClearFlash();
        }
    }
}
