// Stand-in for the game's eColour: the player colours a ColorTinter can apply.
public enum eColour
{
    NONE = 0,
    Red = 1,
    Blue = 2,
    Green = 3,
    Yellow = 4,
}
