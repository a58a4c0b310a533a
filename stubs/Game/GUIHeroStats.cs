// Stand-in for the game's GUIHeroStats: the hero's stats panel (level-up screen): level and spell.
using UnityEngine;

public class GUIHeroStats : MonoBehaviour
{
    private PlayerGameData m_player;
    private TextMesh m_level;
    private TextMesh m_spell;

    public void SetPlayer(PlayerGameData player)
    {
        m_player = player;
        UpdateText();
    }

    private void UpdateText()
    {
        if (m_player == null) return;
        if (m_level != null) m_level.text = "LEVEL " + m_player.Level;
        Powerup spell = m_player.GetPowerupSwappable();
        if (m_spell != null) m_spell.text = spell != null ? spell.GetDisplayName() : string.Empty;
    }
}
