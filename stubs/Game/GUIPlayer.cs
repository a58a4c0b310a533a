// Stand-in for the game's GUIPlayer: one player's HUD panel: name, portrait, gold and the special bar.
using UnityEngine;

public class GUIPlayer : MonoBehaviour
{
    private int m_playerId;
    private TextMesh m_name;
    private exSprite m_portrait;
    private GameObject m_goldIcon;
    private TextMesh m_gold;
    private GUIBar m_barSpecial;

    public void Initialise(int playerId)
    {
        m_playerId = playerId;
    }

    public int GetPlayerId()
    {
        return m_playerId;
    }

    private void Update()
    {
        PlayerData pd = SystemPlayers.GetPlayer(m_playerId);
        if (pd == null) return;
        if (m_name != null) m_name.text = "P" + (m_playerId + 1);
        if (m_gold != null) m_gold.text = pd.Gold.ToString();
        if (m_goldIcon != null) m_goldIcon.SetActive(pd.IsHero);
    }
}
