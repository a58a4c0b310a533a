// Stand-in for the game's eController: which controller a player uses (pads 0-3, keyboards 4-7, the mouse 8).
public enum eController
{
    Pad1 = 0,
    Pad2 = 1,
    Pad3 = 2,
    Pad4 = 3,
    Keyboard = 4,
    Mouse = 8,
    None = -1,
}
