// Stand-in for the game's StatusZone: an area that puts its status on heroes and/or monsters in it.
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatusZone : MonoBehaviour
{
    private Status m_status;
    private bool m_hitsHero = true;
    private bool m_hitsMonster;
    private float m_radius = 16f;

    private void Update()
    {
        if (m_status == null || !Singleton<SystemPlayers>.HasInstance()) return;
        Vector2 at = transform.position;
        foreach (Player p in UnityEngine.Object.FindObjectsOfType<Player>())
        {
            if (p.GetIsHero() ? !m_hitsHero : !m_hitsMonster) continue;
            if (((Vector2)p.transform.position - at).sqrMagnitude > m_radius * m_radius) continue;
            p.AddStatus(m_status, new DamageSource(gameObject), m_status.name);
        }
    }
}
