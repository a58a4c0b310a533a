using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// On its first touch of the hero, wires the conduction web for a short
    /// time.
    /// </summary>
    public class KrnWireHookFx : MonoBehaviour
    {
        /// <summary>How long the wiring lasts.</summary>
        public const float WiredTime = 3f;

        private bool m_done;

        /// <summary>Arms it again.</summary>
        public void Reset()
        {
            m_done = false;
        }

        protected void OnEnable()
        {
            m_done = false;
        }

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (m_done || d == null || d.m_victim == null)
                return;

            GameObject hero = CrawlFurther.Util.ModUtil.Hero();
            Player p = d.m_victim.GetComponentInParent<Player>();
            if (hero == null || p == null || p.gameObject != hero)
                return;

            m_done = true;

            KaurnConduction.Wire(WiredTime);
        }
    }
}
