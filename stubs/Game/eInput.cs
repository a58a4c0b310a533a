// Stand-in for the game's eInput: the game's logical inputs (the mod spells some several ways; one
// thing is one value).
public enum eInput
{
    Up = 0,
    InputUp = 0,
    Down = 1,
    InputDown = 1,
    Left = 2,
    Right = 3,
    Accept = 4,
    Back = 5,
    CANCEL = 5,
    Jump = 6,
    Attack = 7,
    Special = 8,
    Pause = 9,
    Count = 10,
}
