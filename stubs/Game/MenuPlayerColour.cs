// Stand-in for the game's MenuPlayerColour: tints a menu sprite with its player's colour.
using UnityEngine;

public class MenuPlayerColour : MonoBehaviour
{
    public int m_playerId;
    public Color[] m_colours = { Color.red, Color.blue, Color.green, Color.yellow };

    private void Start()
    {
        exSprite sprite = GetComponent<exSprite>();
        if (sprite != null && m_playerId >= 0 && m_playerId < m_colours.Length) sprite.color = m_colours[m_playerId];
    }
}
