using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Kindled by fire nearby; its cuts then set the hero on fire and its spill and ring use their burning slots.</summary>
    public class KnightKindle : VhorrulBehaviour
    {
        public const float TouchRange = 8f;
        public static int SpillSlot = -1, BurnSpillSlot = -1, RingSlot = -1, LitRingSlot = -1;
        private float m_t;

        private bool Kindled { get { return HasStatus(VhorrulFx.Kindled); } }

        private void Update()
        {
            m_t -= Time.deltaTime;
            if (m_t > 0f || !Alive) return;
            m_t = 0.1f;
            if (!Kindled && FireNear(TouchRange) != null) AddStatus(VhorrulFx.Kindled, "vhkindled");
        }

        // ---------------- attacks ----------------

        public void VhKnightSpill() { Attack(Kindled ? BurnSpillSlot : SpillSlot); }

        public void VhKnightRing()
        {
            if (Kindled) { Attack(LitRingSlot); RemoveStatus(VhorrulFx.Kindled); return; }   // the lit ring spends the kindling
            Attack(RingSlot);
        }

        public override void OnHitHero(DamageInfo d)
        {
            if (!Kindled) return;
            if (From(d, VhorrulFx.KnightCut) || From(d, VhorrulFx.KnightCut3)) d.m_status = VhorrulFx.OnFire;
        }
    }
}
