using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>Parts the skull from the body: the skull lies on the floor and takes the hits for the body,
    /// and comes back when called, snapped back, or after a few seconds.</summary>
    public class RattleSkull : OssBehaviour
    {
        public static exSpriteAnimClip BareIdle, BareRun;

        public const float AutoRecall = 6f;

        private OssSkullFx m_skull;
        private bool m_out;
        private bool m_forwarding;
        private float m_outAt;

        public bool Headless
        {
            get { return m_out; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_out = false;
            m_skull = null;
            m_forwarding = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_skull != null) m_skull.Vanish();
            m_skull = null;
            m_out = false;
        }

        /// <summary>Skull off: the body walks on without its head.</summary>
        public void OssSkullOff()
        {
            m_out = true;
            m_outAt = Time.time;
            SetStance(BareIdle, BareRun);
            NextBasic(1);
        }

        public void Landed(Vector2 at)
        {
            if (!Alive || !m_out || m_skull != null || OssivarFx.SkullFloor == null)
            {
                if (Alive && m_skull == null) Home();
                return;
            }

            GameObject go = SystemPool.Spawn(OssivarFx.SkullFloor, at);

            if (go == null) { Home(); return; }

            m_skull = go.GetComponent<OssSkullFx>() ?? go.AddComponent<OssSkullFx>();
            m_skull.Bind(this);
        }

        /// <summary>Call the skull: it hops home and re-seats.</summary>
        public void OssCallSkull()
        {
            if (m_skull != null) m_skull.Recall();
        }

        /// <summary>Bone snap: home at once.</summary>
        public void OssSkullSnap()
        {
            if (m_skull != null) m_skull.Vanish();
            Home();
        }

        public void Home()
        {
            m_skull = null;
            m_out = false;
            SetStance(null, null);
            NextBasic(0);
        }

        /// <summary>The skull took a hit for the body: pass it along as though it had landed itself.</summary>
        public void HitThroughSkull(DamageInfo d)
        {
            if (!Alive || Hp == null) return;

            m_forwarding = true; // don't let the skull shake its own forwarded blow off
            try
            {
                Hp.Damage(new DamageInfo(d.m_amount, d.m_knockbackMultiplier, d.m_stunTime, d.m_direction, d.m_source), false);
            }
            finally
            {
                m_forwarding = false;
            }
        }

        private void Update()
        {
            if (m_out && m_skull != null && Time.time - m_outAt > AutoRecall) { m_skull.Recall(); m_outAt = Time.time; }
            if (m_out && m_skull == null && Time.time - m_outAt > 1.5f) Home(); // skull broke / vanished
        }

        /// <summary>Whilst it's off the body the skull soaks the hits.</summary>
        public override bool BlockHeroHit(DamageInfo d)
        {
            return m_out && !m_forwarding;
        }

        public Vector2 Neck
        {
            get { return Me + new Vector2(Side * 3f, 0f); }
        }
    }
}
