using System;

namespace CrawlFurther.Combat
{
    /// <summary>
    /// Evolution tier from the item's shop cost — pure game data, no UI.
    /// </summary>
    public static class TierRules
    {
        public static float T2Damage = 1f;
        public static float T3Damage = 1f;
        public static float T2SpecialCharge = 0.8f;
        public static float T3SpecialCharge = 0.8f;
        public static float T2Health = 1f;
        public static float T3Health = 1f;
        /// <summary>Tier-1 (starter) monsters: health floor and damage multiplier.</summary>
        public static float StarterMinHealth = 0f;
        public static float StarterDamage = 1f;
        /// <summary>Per-monster-id strength multiplier on damage; null means 1 for every id.</summary>
        public static Func<string, float> StrengthOf;

        public static int Of(float evolveCost)
        {
            if (evolveCost >= 4f) return 3;
            if (evolveCost >= 2f) return 2;
            return 1;
        }

        /// <summary>Damage multiplier for tier 1/2/3: 1, T2Damage, T3Damage.</summary>
        public static float Damage(int tier)
        {
            return tier >= 3 ? T3Damage : tier == 2 ? T2Damage : 1f;
        }

        /// <summary>Health multiplier for tier 1/2/3: 1, T2Health, T3Health.</summary>
        public static float Health(int tier)
        {
            return tier >= 3 ? T3Health : tier == 2 ? T2Health : 1f;
        }

        /// <summary>Special charge factor for tier 1/2/3: 1, T2SpecialCharge, T3SpecialCharge.</summary>
        public static float SpecialCharge(int tier)
        {
            return tier >= 3 ? T3SpecialCharge : tier == 2 ? T2SpecialCharge : 1f;
        }
    }
}
