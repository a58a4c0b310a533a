// Stand-in for the game's Bot: steers a bot player's body to face and near the hero (a bot hero: the
// nearest monster player), attacking when near and using its special when ready.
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
        if (m_playerData == null || m_playerData.BotData == null || m_playerData.GameObject != gameObject) return;
        GameObject target = m_playerData.IsHero ? GetNearestMonster() : SystemLevel.GetHeroObject();
        Health health = GetComponent<Health>();
        if (target == null || target == gameObject || (health != null && health.IsDead()))
        {
            m_playerData.BotData.SetInput(Vector2.zero, false, false);
            return;
        }
        Player me = GetComponent<Player>();
        PlayerMovement movement = GetComponent<PlayerMovement>();
        Vector2 to = (Vector2)target.transform.position - (Vector2)transform.position;
        if (movement != null) movement.SetDirection(to);
        m_playerData.BotData.SetInput(to.sqrMagnitude > 400f ? to.normalized : Vector2.zero, to.sqrMagnitude <= 900f,
            me != null && me.GetSpecialReady());
    }

    // The hero's quarry: the nearest living monster player.
    private GameObject GetNearestMonster()
    {
        GameObject nearest = null;
        foreach (PlayerData pd in SystemPlayers.GetActivePlayers())
            if (pd != m_playerData && pd.IsMonster && (nearest == null || (pd.GameObject.transform.position - transform.position).sqrMagnitude
                < (nearest.transform.position - transform.position).sqrMagnitude)) nearest = pd.GameObject;
        return nearest;
    }
}
