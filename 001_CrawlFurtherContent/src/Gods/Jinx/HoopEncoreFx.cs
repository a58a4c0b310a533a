using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    // The Flaming Hoop: if the attack goes away without touching anything,
    // its owner is told the hoop missed.
    public class HoopEncoreFx : MonoBehaviour
    {
        private RingmasterEncore m_owner;
        private int m_encore;
        private bool m_hit;

        public void Bind(RingmasterEncore owner, int encore)
        {
            m_owner = owner;
            m_encore = encore;
            m_hit = false;
        }

        private void MsgOnAttackContact(DamageInfo d)
        {
            m_hit = true;
        }

        private void OnDisable()
        {
            RingmasterEncore owner = m_owner;
            m_owner = null;
            if (owner == null || m_hit || SystemMain.GetDeloadInProgress()) return;
            owner.HoopMissed(m_encore);
        }
    }
}
