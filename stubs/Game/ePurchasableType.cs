// Stand-in for the game's ePurchasableType: what kind of thing a shop item is.
public enum ePurchasableType
{
    Weapon1HMelee = 0,
    Spell = 1,
    Potion = 2,
    Artifact = 3,
}
