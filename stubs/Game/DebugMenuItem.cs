// Stand-in for the game's DebugMenuItem: one entry of the game's debug menu.
using System;

public class DebugMenuItem
{
    public string m_type;
    public string m_name;
    public Action m_action;
}
