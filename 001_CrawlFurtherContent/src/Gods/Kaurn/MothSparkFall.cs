/*
 * While the unit holds at least 3 pips and is alive, it counts as full: the full stance goes on,
 * and a spark-fall effect spawns every Beat seconds within a few units of itself. KrnDrink works
 * separately from that state. It consumes up to MaxDrink active rod nodes within DrinkReach,
 * nearest first, then heals and stores charge in proportion to how many it took.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// Moth at full charge. It drinks the nearest rods into itself, healing and storing charge
    /// for each, and while full it sheds a spark-fall firework around itself.
    /// </summary>
    public class MothSparkFall : KaurnBehaviour
    {
        public const float Beat = 0.45f;
        public const float DrinkReach = 80f;
        public const float Heal = 0.6f;
        public const int MaxDrink = 4;

        public static exSpriteAnimClip FullIdle;
        public static exSpriteAnimClip FullRun;

        private bool m_full;
        private float m_beat;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Starting false means a unit that is already full on enable gets its stance applied
            // by the next Update, because the first comparison differs.
            m_full = false;
            // m_beat only counts down while full and keeps its value when charge drops, so this
            // reset only sets the first spark after enabling.
            m_beat = Beat;
        }

        private void Update()
        {
            bool full = Unit.pips >= 3 && Alive;
            // The stance is set only when the full state flips, not every frame; when not full,
            // null clips are passed.
            if (full != m_full)
            {
                m_full = full;
                SetStance(full ? FullIdle : null, full ? FullRun : null);
            }
            if (!full) return;

            m_beat -= Time.deltaTime;
            if (m_beat > 0f) return;
            m_beat = Beat;
            if (KaurnFx.SparkFall != null)
                FxFactory.SpawnOwned(KaurnFx.SparkFall,
                    Me + new Vector2(Random.Range(-5f, 5f), Random.Range(-2f, 2f)), Own, 0f);
        }

        /// <summary>Moth signal: spend the full charge on the nearest rods.</summary>
        public void KrnDrink()
        {
            int eaten = 0;
            Vector2 me = Me;
            var rods = new List<KrnNode>();
            foreach (var candidate in Registered<KrnNode>.Snapshot())
            {
                if (candidate == null || !candidate.gameObject.activeInHierarchy) continue;
                if (!candidate.IsRod) continue;
                // Squared distances avoid a square root, so reach 80 compares against 6400.
                if (((Vector2)candidate.transform.position - me).sqrMagnitude > DrinkReach * DrinkReach) continue;
                rods.Add(candidate);
            }
            // Ascending squared distance puts the nearest rods first, so the MaxDrink cap below
            // keeps the closest ones.
            rods.Sort((a, b) => ((Vector2)a.transform.position - me).sqrMagnitude
                .CompareTo(((Vector2)b.transform.position - me).sqrMagnitude));
            foreach (var node in rods)
            {
                if (eaten >= MaxDrink) break;
                Vector2 at = node.transform.position;
                if (KaurnFx.Drain != null) SystemPool.Spawn(KaurnFx.Drain, at);
                if (KaurnFx.RodDark != null) SystemPool.Spawn(KaurnFx.RodDark, at);
                node.Remove();
                eaten++;
            }
            // With no rods in reach, nothing heals and no charge is stored.
            if (eaten == 0) return;

            // Three rods eaten gives a heal of 0.6 × 3 = 1.8 and stores 3.
            Monster.Heal(Heal * eaten);
            Unit.Store(eaten);
        }
    }
}
