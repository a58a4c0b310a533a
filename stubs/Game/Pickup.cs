// Stand-in for the game's Pickup: a thing on the floor that sends its message to who collects it.
using System;
using UnityEngine;

public class Pickup : MonoBehaviour
{
    private string m_message = "MsgCollectGold";
    private MsgParams m_messageParams = new MsgParams();
    private GameObject m_spawnOnCollect;
    private bool m_canHeroCollect = true;
    private bool m_canMonsterCollect;
    private bool m_canGhostCollect;

    private const float CollectRadius = 12f;

    // A player's body that touches it and may collect it does.
    private void Update()
    {
        foreach (Player p in FindObjectsOfType<Player>())
            if (p.GetPlayerData() != null && Vector2.Distance(p.transform.position, transform.position) <= CollectRadius && Collect(p)) return;
    }

    public string GetMessage()
    {
        return m_message;
    }

    public bool CanCollect(Player player)
    {
        if (player == null) return false;
        if (player.GetIsGhost()) return m_canGhostCollect;
        return player.GetIsHero() ? m_canHeroCollect : m_canMonsterCollect;
    }

    // The player collects this pickup: it gets the message, and the pickup goes.
    public bool Collect(Player player)
    {
        if (!CanCollect(player)) return false;
        player.SendMessage(m_message, m_messageParams, SendMessageOptions.DontRequireReceiver);
        if (m_spawnOnCollect != null) SystemPool.Spawn(m_spawnOnCollect, transform.position);
        SystemPool.Despawn(gameObject);
        return true;
    }
}
