/*
 * Drives a captain's grapple and gaff. BelGrappleFire fixes the swing's start point, an end point
 * past the hero and a raised hook point, then lays the rope. BelSwing starts a per-frame arc in
 * Update that reuses those points, so it must come after a fire. EndSwing clears the rope and
 * despawns the hook, whether the arc finishes, the captain dies or it is disabled. A gaff hit
 * drags the hero toward the captain, and either a gaff or a grapple-kick hit starts a short watch
 * that roots him if he is in brine.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// Captain of Bel-Mora: gaffs the hero toward it and swings across on a
    /// grappling rope. A hero who ends up in brine shortly after a gaff or a
    /// kick is held there by a kelp hand.
    /// </summary>
    public class CaptainGrapple : BelBehaviour
    {
        public const float Haul = 24f, Swing = 0.5f, Bulge = 18f, Past = 18f;
        public const float Watch = 0.6f;

        Vector2 m_from, m_to;
        Vector2 m_hookAt;
        GameObject m_hook;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Resetting to -1 keeps a re-enabled captain from resuming an old swing.
            m_swing = -1f;
            m_hook = null;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EndSwing();
        }

        public override void OnHitHero(DamageInfo d)
        {
            GameObject hero = ModUtil.Hero();
            if (hero == null)
            {
                return;
            }
            // The gaff drags him in; either hit holds him if he ends up in brine.
            if (BelBehaviour.HitFrom(d, BelMoraFx.CaptainGaff))
            {
                BelWater.Drag(this, hero, Me, Haul, 0.18f);
                StartCoroutine(Overboard(hero));
                return;
            }
            if (BelBehaviour.HitFrom(d, BelMoraFx.GrappleKick))
            {
                StartCoroutine(Overboard(hero));
            }
        }

        /// <summary>
        /// Overboard is not keyed to where the hero landed but to where he is,
        /// watched for a moment after.
        /// </summary>
        System.Collections.IEnumerator Overboard(GameObject hero)
        {
            float t = 0f;
            // Runs for at most Watch (0.6) seconds and stops early if the hero goes inactive; the
            // first frame he stands in brine roots him, spawns the kelp hand and ends the watch.
            while (t < Watch && hero != null && hero.activeInHierarchy)
            {
                t += Time.deltaTime;
                Vector2 p = hero.transform.position;
                if (BelWater.InBrine(p))
                {
                    Player player = hero.GetComponent<Player>();
                    if (player != null && ModStatus.Root != null)
                    {
                        player.AddStatus(ModStatus.Root, Own, "beloverboard");
                    }
                    if (BelMoraFx.KelpHand != null)
                    {
                        SystemPool.Spawn(BelMoraFx.KelpHand, p);
                    }
                    yield break;
                }
                yield return null;
            }
        }

        public void BelGrappleFire()
        {
            if (!Alive)
            {
                return;
            }
            Vector2 at = HeroPos;
            Vector2 dir = at - Me;
            if (dir.sqrMagnitude < 1f)
            {
                dir = Face;
            }
            dir.Normalize();

            m_from = Me;
            // The landing point overshoots the hero by Past (18) units along the line from the
            // captain.
            m_to = ModUtil.SafePoint(Me, at + dir * Past, 8f);
            // The hook point probes up to 200 units beyond the hero and sits 14 units higher.
            m_hookAt = ModUtil.SafePoint(at, at + dir * 200f, 2f) + new Vector2(0f, 14f);

            if (BelMoraFx.GrappleHook != null)
            {
                m_hook = SystemPool.Spawn(BelMoraFx.GrappleHook, m_hookAt);
            }
            // The rope hangs from Haul units above the captain's position, the same height Update
            // uses while swinging.
            m_rope.Lay(BelMoraFx.RopeLink, Me + new Vector2(0f, Haul), m_hookAt, 3f, false, 0f);
        }

        public void BelSwing()
        {
            if (Alive)
            {
                m_swing = 0f;
            }
        }

        void Update()
        {
            if (m_swing < 0f)
            {
                return;
            }
            if (!Alive)
            {
                EndSwing();
                return;
            }
            m_swing += Time.deltaTime;
            // f runs from 0 to 1 over Swing (0.5) seconds; for example, 0.25 s in gives 0.5.
            float f = Mathf.Clamp01(m_swing / Swing);
            Vector2 line = m_to - m_from;
            // The perpendicular is flipped to point up, so the arc bows upward in either
            // direction: for a line (100,0) or (-100,0) the offset is (0,1) times 18 at mid-swing,
            // where sin is 1.
            Vector2 perp = new Vector2(-line.y, line.x).normalized;
            if (perp.y < 0f)
            {
                perp = -perp;
            }
            Vector2 pos = m_from + line * f + perp * Bulge * Mathf.Sin(f * Mathf.PI);
            ModUtil.Teleport(gameObject, pos);
            m_rope.Lay(BelMoraFx.RopeLink, pos + new Vector2(0f, Haul), m_hookAt, 3f, false, 0f);
            if (f >= 1f)
            {
                EndSwing();
            }
        }

        void EndSwing()
        {
            m_swing = -1f;
            m_rope.Clear();
            if (m_hook != null && m_hook.activeInHierarchy && !SystemMain.GetDeloadInProgress())
            {
                SystemPool.Despawn(m_hook);
            }
            m_hook = null;
        }

        /// <summary>
        /// Negative means idle; BelSwing sets it to 0 and Update counts up from there.
        /// </summary>
        float m_swing = -1f;
        readonly BelLine m_rope = new BelLine();
    }
}
