/*
 * KrnStampede restarts a coroutine that charges the unit in a straight line toward where the hero
 * stood, going up to 24 units past it and never more than 160 in all. A ram effect rides ahead of
 * the unit and is swapped for a harder one as the run passes 50 and 100, unless Struck was called
 * during this charge. A blocked step ends the charge with a hit effect and the stuck clip;
 * otherwise a stud drops every 36 units. The ram is despawned when the charge ends and when the
 * unit is disabled.
 */
namespace CrawlFurther.Content.Gods.Kaurn
{
    using System.Collections;
    using CrawlFurther.Monsters;
    using UnityEngine;

    public class BullMomentum : KaurnBehaviour
    {
        public const float Speed = 230f;
        public const float MaxRun = 160f;
        public const float Overshoot = 24f;
        public const float Hard = 50f;
        public const float Full = 100f;
        public const float StuckTime = 1.5f;
        public const float StudEvery = 36f;
        public const float Ahead = 12f;

        public static exSpriteAnimClip ChargeClip;
        public static exSpriteAnimClip StuckClip;

        GameObject m_ram;
        bool m_struck;

        /// <summary>
        /// Disabling the unit mid-charge would otherwise leave the ram in the world.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            DropRam();
        }

        /// <summary>
        /// Once set, the ram is no longer swapped for the rest of the charge; each new charge
        /// clears the flag.
        /// </summary>
        public void Struck() { m_struck = true; }

        void DropRam()
        {
            // An inactive ram is only forgotten, not despawned.
            if (m_ram != null && m_ram.activeInHierarchy) { SystemPool.Despawn(m_ram); }
            m_ram = null;
        }

        public void KrnStampede()
        {
            StopAllCoroutines();
            StartCoroutine(Charge());
        }

        IEnumerator Charge()
        {
            Vector2 target = HeroPos;
            Vector2 start = Me;
            Vector2 toward = target - start;
            // With the hero within one unit, the charge uses the current facing rather than
            // normalizing a near-zero vector.
            Vector2 dir = toward.sqrMagnitude > 1f ? toward.normalized : Face;
            // Example: hero 100 away gives min(160, 124) = 124; hero 150 away is capped at 160.
            float goal = Mathf.Min(MaxRun, toward.magnitude + Overshoot);
            Monster.Face(target);
            Hold(ChargeClip, 3f);
            m_struck = false;
            float run = 0f;
            float nextStud = StudEvery;
            int tier = -1;
            while (run < goal && Alive)
            {
                // Tier 0 below 50 units of run, 1 from 50, 2 from 100.
                int speed = run >= Full ? 2 : run >= Hard ? 1 : 0;
                // The ram swaps in the frame the charge hardens.
                if (!m_struck && speed != tier)
                {
                    tier = speed;
                    DropRam();
                    GameObject template = speed == 2 ? KaurnFx.RamFull : speed == 1 ? KaurnFx.RamHard : KaurnFx.Ram;
                    if (template != null)
                    {
                        // The ram sits Ahead units along the charge direction and 9 units up; the
                        // same offset is reapplied after every step.
                        m_ram = FxFactory.SpawnOwned(template, Me + dir * Ahead + new Vector2(0f, 9f), Own, 0f);
                    }
                }
                // At 60 frames per second a step is about 3.83 units.
                float step = Speed * Time.deltaTime;
                Vector2 from = Me;
                // Probe the step joint-to-joint: a one-tile wall must stop the run, not be stepped over.
                if (!CrawlFurther.Util.ModUtil.Clear(from + new Vector2(0f, 3f), from + new Vector2(0f, 3f) + dir * (step + 14f)))
                {
                    // The ram is dropped before the hit effect, and Release comes before the stuck
                    // clip is held for StuckTime.
                    DropRam();
                    if (KaurnFx.HitFx != null) { SystemPool.Spawn(KaurnFx.HitFx, from + dir * 16f + new Vector2(0f, 10f)); }
                    Release();
                    Hold(StuckClip, StuckTime);
                    yield break;
                }
                Place(from + dir * step);
                run += step;
                if (m_ram != null)
                {
                    m_ram.transform.position = new Vector3(
                        Me.x + dir.x * Ahead, Me.y + dir.y * Ahead + 9f, m_ram.transform.position.z);
                }
                // At most one stud drops per frame; nextStud moves by one interval each time, so a
                // long frame's extra thresholds fall on the following frames.
                if (run >= nextStud)
                {
                    nextStud += StudEvery;
                    if (KaurnFx.Stud != null) { FxFactory.SpawnOwned(KaurnFx.Stud, Me - dir * 6f, Own, 0f); }
                }
                yield return null;
            }
            // Reaching the goal or dying ends the loop the same way: the ram is dropped and the
            // held clip released.
            DropRam();
            Release();
        }
    }
}
