// Stand-in for the game's eAllowedDamageSource: what may damage a Health.
public enum eAllowedDamageSource
{
    Any = 0,
    DamagableProp = 1,
}
