using CrawlFurther.Util;

namespace CrawlFurther.Heroes
{
    /// <summary>
    /// Whoever kills the hero takes the hero over. A kill by one of the mod's own effects
    /// (an echo, an owned spawn) may carry no player; the kill is credited to the player
    /// behind it (ModUtil.CreditFor), so the handover still goes to them.
    /// </summary>
    public static class HeroHandover
    {
        public static DamageInfo Credited(Player killed, DamageInfo damage)
        {
            if (killed == null || damage == null || damage.m_source == null
                || damage.m_source.m_sourcePlayer != null || killed.gameObject != ModUtil.Hero()) return damage;
            PlayerData pd = ModUtil.CreditFor(damage.m_source);
            if (pd == null || pd.IsHero) return damage;
            DamageInfo d = R.Clone(damage);
            d.m_source = R.Clone(damage.m_source);
            d.m_source.m_sourcePlayer = pd;
            return d;
        }
    }
}
