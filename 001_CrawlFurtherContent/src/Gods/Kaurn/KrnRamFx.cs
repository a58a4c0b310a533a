/*
 * Reports a ram's hits on the hero to the BullMomentum of the monster that owns the ram, found
 * through the damage source stamped on the attack.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// On touching the hero, tells its host's <see cref="BullMomentum"/>
    /// that the ram struck.
    /// </summary>
    public class KrnRamFx : MonoBehaviour
    {
        /// <summary>
        /// Holds no per-spawn state, so there is nothing to clear.
        /// </summary>
        public void Reset()
        {
        }

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null)
                return;

            GameObject hero = CrawlFurther.Util.ModUtil.Hero();
            Player p = d.m_victim.GetComponentInParent<Player>();
            // Only a hit on the current hero's Player counts.
            if (hero == null || p == null || p.gameObject != hero)
                return;

            DamageSource src = FxFactory.SourceOf(gameObject);
            // With no stamped source, no owner, or an owner without BullMomentum, the hit is
            // dropped.
            BullMomentum bull = src != null && src.m_sourceOwner != null
                ? src.m_sourceOwner.GetComponent<BullMomentum>() : null;
            // There is no one-shot flag here, so every contact with the hero calls Struck again.
            if (bull != null)
                bull.Struck();
        }
    }
}
