// Stand-in for the game's MenuButtonEvolveMonster: an evolve-screen button showing one of the
// player's monsters.
using UnityEngine;

public class MenuButtonEvolveMonster : MonoBehaviour
{
    private PlayerData m_playerData;
    private int m_monsterId;
    private exSprite m_sprite;

    public void SetMonsterData(PlayerData playerData, int monsterId)
    {
        m_playerData = playerData;
        m_monsterId = monsterId;
        PlayerMonsterData[] monsters = playerData != null && playerData.GameData != null ? playerData.GameData.GetMonsterData() : null;
        bool has = monsters != null && monsterId >= 0 && monsterId < monsters.Length && monsters[monsterId] != null;
        if (m_sprite == null) m_sprite = GetComponentInChildren<exSprite>(true);
        if (m_sprite != null) m_sprite.gameObject.SetActive(has && monsters[monsterId].GetPrefab() != null);
    }

    public PlayerMonsterData GetMonsterData()
    {
        PlayerMonsterData[] monsters = m_playerData != null && m_playerData.GameData != null ? m_playerData.GameData.GetMonsterData() : null;
        return monsters != null && m_monsterId >= 0 && m_monsterId < monsters.Length ? monsters[m_monsterId] : null;
    }

    public int GetMonsterId()
    {
        return m_monsterId;
    }
}
