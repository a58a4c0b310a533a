// Stand-in for the game's eController: which controller a player uses (pads 0-3, then keyboard, mouse).
public enum eController
{
    Pad1 = 0,
    Pad2 = 1,
    Pad3 = 2,
    Pad4 = 3,
    Keyboard = 4,
    Mouse = 5,
    None = -1,
}
