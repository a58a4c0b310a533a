// Stand-in for the game's HeroStatModifier: points added to one hero stat.
using System;

[Serializable]
public class HeroStatModifier
{
    public eHeroStatTypes m_type;
    public int m_amount;
}
