// Stand-in for the game's eHeroStatTypes: the hero's levelled stats.
public enum eHeroStatTypes
{
    Vitality = 0,
    Strength = 1,
    Dexterity = 2,
}
