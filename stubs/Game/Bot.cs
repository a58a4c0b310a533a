// Stand-in for the game's Bot: steers a bot player's body towards the hero.
using System;
using UnityEngine;

public class Bot : MonoBehaviour
{
    private PlayerData m_playerData;

    public void Init(PlayerData playerData)
    {
        m_playerData = playerData;
    }

    private void Update()
    {
        if (m_playerData == null || m_playerData.BotData == null) return;
        GameObject hero = SystemLevel.GetHeroObject();
        if (hero == null || hero == gameObject)
        {
            m_playerData.BotData.SetInput(Vector2.zero, false);
            return;
        }
        Vector2 to = (Vector2)hero.transform.position - (Vector2)transform.position;
        m_playerData.BotData.SetInput(to.sqrMagnitude > 400f ? to.normalized : Vector2.zero, to.sqrMagnitude <= 900f);
    }
}
