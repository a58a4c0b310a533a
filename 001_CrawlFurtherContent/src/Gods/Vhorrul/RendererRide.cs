/*
 * VhRide and VhRideEnd toggle a flag; while it is set, OnHeroHit, called from Patch_VhorrulHits,
 * zeroes the hit's knockback multiplier.
 */
using UnityEngine;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>While riding, the hero's hits do not knock it back.</summary>
    public class RendererRide : VhorrulBehaviour
    {
        private bool m_riding;

        /// <summary>
        /// Enabling always starts out of the ride.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); m_riding = false; }

        public void VhRide() { m_riding = true; }
        public void VhRideEnd() { m_riding = false; }

        public override void OnHeroHit(DamageInfo d)
        {
            if (m_riding) d.m_knockbackMultiplier = 0f;
        }
    }
}
