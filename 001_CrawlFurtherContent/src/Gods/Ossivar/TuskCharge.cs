/*
 * Adds a charge mode on top of the scent behaviour, active between OssChargeOn and OssChargeOff
 * while the unit is alive and attacking. While the hero bleeds, the heading bends toward the hero
 * at up to 160 degrees per second, never more than 40 degrees from the starting angle. Each frame
 * it checks unlocked bone piles. Any pile within 12 units bursts into four shards. Piles within 40
 * units ahead glow once per charge.
 */
namespace CrawlFurther.Content.Gods.Ossivar
{
    using System.Collections.Generic;
    using CrawlFurther.Monsters;
    using UnityEngine;

    public class TuskCharge : HoundScent
    {
        public const float MaxBend = 40f;
        public const float TurnRate = 160f;
        public const float Trample = 12f;
        public const float GlowAhead = 40f;

        bool m_charging;
        float m_startAngle;
        readonly HashSet<BonePileFx> m_glowed = new HashSet<BonePileFx>();

        protected override void OnEnable()
        {
            base.OnEnable();
            m_charging = false;
        }

        public void OssChargeOn()
        {
            m_charging = true;
            // The start angle anchors the bend limit; clearing the set lets piles glow again on
            // the next charge.
            m_startAngle = OssBehaviour.AngleOf(Face);
            m_glowed.Clear();
        }

        public void OssChargeOff() { m_charging = false; }

        protected override void Update()
        {
            base.Update();
            if (!m_charging) { return; }
            // Dying or leaving the attack ends the charge even without OssChargeOff.
            if (!Alive || !InAttack) { m_charging = false; return; }
            if (OssBehaviour.HeroBleeding && Move != null)
            {
                float facing = OssBehaviour.AngleOf(Face);
                float toHero = OssBehaviour.AngleOf(HeroPos - Me);
                float turned = Mathf.MoveTowardsAngle(facing, toHero, TurnRate * Time.deltaTime);
                // Example: start 0 and turned 55 clamp the bend to 40, so the heading is 40.
                float bend = Mathf.DeltaAngle(m_startAngle, turned);
                Move.SetDirection(OssBehaviour.Dir(m_startAngle + Mathf.Clamp(bend, -MaxBend, MaxBend)));
            }
            foreach (var pile in Registered<BonePileFx>.Snapshot())
            {
                if (pile == null || pile.Locked) { continue; }
                Vector2 offset = pile.Pos - Me;
                if (offset.sqrMagnitude < Trample * Trample) { Burst(pile); }
                else if (offset.sqrMagnitude < GlowAhead * GlowAhead
                    && Vector2.Dot(offset.normalized, Face) > 0.7f
                    && OssivarFx.PileGlow != null && m_glowed.Add(pile))
                {
                    SystemPool.Spawn(OssivarFx.PileGlow, pile.Pos);
                }
            }
        }

        void Burst(BonePileFx pile)
        {
            // The position is read before Consume.
            Vector2 at = pile.Pos;
            pile.Consume();
            if (OssivarFx.PlateShatter != null) { SystemPool.Spawn(OssivarFx.PlateShatter, at); }
            if (OssivarFx.TuskShard == null) { return; }
            // The shards fly at 45, 135, 225 and 315 degrees from facing, a diagonal cross.
            float center = OssBehaviour.AngleOf(Face) + 45f;
            for (int i = 0; i < 4; i++)
            {
                FxFactory.SpawnOwned(OssivarFx.TuskShard, at, Own, center + 90f * i);
            }
        }
    }
}
