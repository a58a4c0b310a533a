/*
 * Anointing sets two charges on every other living behaviour within 50 units, found by a
 * scene-wide search, and on itself only when none was found; charges are set, not added. Every 0.1
 * s the next attack is overridden to 1 while it holds charges, else to 0.
 */
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Anoints every living kin in range with two charges, or itself if none; while anointed it switches attack.</summary>
    public class ReliquaryAnoint : VhorrulBehaviour
    {
        public const float Range = 50f;
        private Attacks m_attacks;
        private float m_t;

        protected override void Awake()
        {
            base.Awake();
            m_attacks = Body != null ? R.Get<Attacks>(Body, "m_playerAttacks") : null;
        }

        public void VhAnoint()
        {
            if (!Alive) return;
            int n = 0;
            foreach (var ent in FindObjectsOfType<VhorrulBehaviour>())
            {
                if (ent == null || ent == this || !ent.Alive) continue;
                // Squared distance against 2500 keeps the range at 50 units without a square root.
                if (((Vector2)ent.transform.position - Me).sqrMagnitude > Range * Range) continue;
                ent.SetAnointed(2);
                n++;
            }
            if (n == 0) SetAnointed(2);
        }

        private void Update()
        {
            m_t -= Time.deltaTime;
            if (m_t > 0f || m_attacks == null) return;
            m_t = 0.1f;
            m_attacks.SetNextAttackOverride(Anointed > 0 ? 1 : 0);
        }
    }
}
