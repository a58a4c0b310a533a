using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Items
{
    /// <summary>
    /// Joins the hero's item perks (HeroPerks, HeroPerks2) to the core's events: each hero gets
    /// both components, hits on the hero may be blocked or softened by them, the hero's own hits
    /// are raised by them, and the hero's attacks may be echoed.
    /// </summary>
    public static class HeroItemHooks
    {
        public static void PlayerAwake(Player p)
        {
            if (p == null || !R.Get<bool>(p, "m_isHero")) return;
            if (p.GetComponent<HeroPerks>() == null) p.gameObject.AddComponent<HeroPerks>();
            if (p.GetComponent<HeroPerks2>() == null) p.gameObject.AddComponent<HeroPerks2>();
        }

        /// <summary>True when the hit is taken away entirely.</summary>
        public static bool Damage(Health health, DamageInfo damage, GameObject attacker)
        {
            GameObject hero = ModUtil.Hero();
            if (health == null || damage == null || hero == null) return false;
            if (health.gameObject == hero)
            {
                if (attacker == hero) return false;
                HeroPerks perks = hero.GetComponent<HeroPerks>();
                if (perks != null && perks.TryBlock()) return true;
                HeroPerks2 perks2 = hero.GetComponent<HeroPerks2>();
                if (perks2 == null || damage.m_isDamageFromStatus) return false;
                damage.m_amount = perks2.OnIncoming(damage.m_amount, attacker);
                return damage.m_amount <= 0f;
            }
            if (attacker == hero && !damage.m_isDamageFromStatus)
            {
                HeroPerks2 perks2 = hero.GetComponent<HeroPerks2>();
                if (perks2 != null) damage.m_amount = perks2.OnOutgoing(damage.m_amount);
            }
            return false;
        }

        public static void EffectSpawned(Player owner, GameObject inst, GameObject tmpl)
        {
            if (owner == null || inst == null || owner.gameObject != ModUtil.Hero()) return;
            HeroPerks perks = owner.GetComponent<HeroPerks>();
            if (perks != null) perks.TryEcho(inst, tmpl);
        }
    }
}
