// Stand-in for the game's PlayerStats: counted stats of a player (per game or lifetime).
using System;
using System.Collections.Generic;

[Serializable]
public class PlayerStats
{
    public enum eStat
    {
        Gold = 0,
        Kills = 1,
        LocalEctoplasm = 2,
        GlobalEctoplasm = 3,
        EctoplasmDeveloped = 4,
        EctoplasmGift = 5,
        FodderEctoplasmPickedUp = 6,
        FodderEctoplasmSpentOnBossFloors = 7,
        HeroVitality = 8,
        HeroStrength = 9,
        HeroDexterity = 10,
    }

    private Dictionary<eStat, float> m_stats = new Dictionary<eStat, float>();

    public float GetStat(eStat stat)
    {
        float v;
        return m_stats.TryGetValue(stat, out v) ? v : 0f;
    }

    public void IncrementStat(eStat stat, float amount)
    {
        m_stats[stat] = GetStat(stat) + amount;
    }

    public void Clear()
    {
        m_stats.Clear();
    }
}
