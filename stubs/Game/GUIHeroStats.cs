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

    public static GUIHeroStats Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "HeroStats");
        GUIHeroStats stats = root.AddComponent<GUIHeroStats>();
        stats.m_level = SystemMenu.NewTextMesh(root.transform, "Level", null, "CrawlMedium", Vector3.zero);
        stats.m_spell = SystemMenu.NewTextMesh(root.transform, "Spell", null, "CrawlSmall", new Vector3(0f, -8f, 0f));
        return stats;
    }
}
