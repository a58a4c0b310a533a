// Stand-in for the game's MenuLevelResultsMonster: a monster on the level results screen, tinted with
// its player's colour, showing the monster's current sprite.
using UnityEngine;

public class MenuLevelResultsMonster : MonoBehaviour
{
    private exSprite m_tintedSprite;
    private Player m_monster;
    private Color m_tint = Color.white;

    public void SetMonster(Player monster, Color tint)
    {
        m_monster = monster;
        m_tint = tint;
    }

    private void Update()
    {
        if (m_tintedSprite == null || m_monster == null) return;
        exSprite src = m_monster.GetComponent<exSprite>();
        if (src != null && (src.atlas != m_tintedSprite.atlas || src.index != m_tintedSprite.index))
            m_tintedSprite.SetSprite(src.atlas, src.index, false);
        m_tintedSprite.color = m_tint;
    }
}
