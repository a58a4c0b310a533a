/*
 * Intercepts damage before it lands: the first blow that would kill instead leaves 0.05 health. A
 * coroutine then runs the downed phase, with invincibility under the "ossgrim" tag, a ring effect,
 * and fall, heap and rise clips. If the hero comes within 9 during the three-second wait,
 * invincibility is lifted and the monster is killed with hero-sourced damage; otherwise it rises
 * and is healed up to RiseHealth. m_down blocks a second trigger while downed, and m_used limits
 * the effect to once until the component is re-enabled.
 */
using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Over Grim: once per life a killing blow leaves him just alive
    // instead. He goes down, invincible, inside a ring for three
    // seconds; a hero standing over him meanwhile finishes him, else he
    // gets back up with his health raised to RiseHealth.
    public class GrimUndying : OssBehaviour
    {
        public const float Wait = 3f;
        public const float RiseHealth = 3f;
        public const float StandOn = 9f;

        public static exSpriteAnimClip FallClip;
        public static exSpriteAnimClip HeapClip;
        public static exSpriteAnimClip RiseClip;

        private bool m_used;
        private bool m_down;
        private GameObject m_ring;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_used = false;
            m_down = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Clears the tag and ring if the monster is disabled mid-phase.
            if (Hp != null) Hp.StopInvincibility("ossgrim");
            DropRing();
            m_down = false;
        }

        private void DropRing()
        {
            if (m_ring != null && m_ring.activeInHierarchy) SystemPool.Despawn(m_ring);
            m_ring = null;
        }

        public override void BeforeDamage(DamageInfo d)
        {
            // Triggers only when the blow is at least the current health.
            if (m_used || m_down || Hp == null || d.m_amount < Hp.GetHealthCurrent()) return;
            // For example, with 2 health a blow of 5 becomes 1.95, leaving 0.05.
            m_used = true;
            // leave a sliver of health so the blow does not kill
            d.m_amount = Mathf.Max(0f, Hp.GetHealthCurrent() - 0.05f);
            d.m_knockbackMultiplier = 0f;
            StartCoroutine(Undying());
        }

        private IEnumerator Undying()
        {
            m_down = true;
            // Waits a frame so the reduced blow is applied first; if the monster died anyway, the
            // phase is abandoned.
            yield return null;
            if (Hp == null || !Hp.IsAlive()) { m_down = false; yield break; }
            Hp.StartInvincibility("ossgrim");
            // Holds through the wait plus the 0.6 seconds that cover the rise.
            Hold(FallClip, Wait + 0.6f);
            if (OssivarFx.GrimRing != null)
                m_ring = SystemPool.Spawn(OssivarFx.GrimRing, Me);
            float t = 0f;
            bool heap = false;
            while (t < Wait)
            {
                t += Time.deltaTime;
                // The heap clip replaces the fall after 0.45 seconds.
                if (!heap && t > 0.45f) { heap = true; Play(HeapClip); }
                if (Hero != null && (HeroPos - Me).sqrMagnitude < StandOn * StandOn)
                {
                    DropRing();
                    Hp.StopInvincibility("ossgrim");
                    m_down = false;
                    Hp.InstaKill(new DamageInfo(99f, 0f, 0f, Vector2.up, ModUtil.HeroSource()));
                    yield break;
                }
                yield return null;
            }
            DropRing();
            Play(RiseClip);
            yield return new WaitForSeconds(0.5f);
            Hp.StopInvincibility("ossgrim");
            // Heals only the shortfall: at 0.05 health it heals 2.95, and at 3 or more it heals
            // nothing.
            float missing = RiseHealth - Hp.GetHealthCurrent();
            if (missing > 0f) Monster.Heal(missing);
            m_down = false;
        }
    }
}
