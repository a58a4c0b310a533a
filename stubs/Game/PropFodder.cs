// Stand-in for the game's PropFodder: a fodder body a ghost player climbs into.
using System;
using UnityEngine;

public class PropFodder : Prop
{
    private bool m_actionerInside;
    private GameObject m_ghostInhabitingEffect;
    private PlayerData m_inhabitant;
    private GameObject m_effect;

    public bool GetInhabited()
    {
        return m_actionerInside;
    }

    public PlayerData GetInhabitant()
    {
        return m_inhabitant;
    }

    public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
        if (m_actionerInside || actioner == null || actioner.IsHero || actioner.GameObject == null) return false;
        Player body = actioner.GameObject.GetComponent<Player>();
        return body != null && body.GetIsGhost() && base.GetCanAction(actioner, altButton);
    }

    // The ghost goes inside: it takes this body over.
    public override bool OnAction(Player actioner, bool altButton)
    {
        PlayerData pd = actioner != null ? actioner.GetPlayerData() : null;
        if (pd == null || !GetCanAction(pd, altButton)) return false;
        m_actionerInside = true;
        m_inhabitant = pd;
        if (m_ghostInhabitingEffect != null) m_effect = SystemPool.Spawn(m_ghostInhabitingEffect, transform.position);
        SystemPool.Despawn(actioner.gameObject);
        Player body = GetComponent<Player>();
        if (body != null) body.OnInhabitAI(pd);
        return true;
    }

    // The ghost inside comes out again.
    private void ReleasePlayer()
    {
        if (!m_actionerInside) return;
        PlayerData pd = m_inhabitant;
        m_actionerInside = false;
        m_inhabitant = null;
        if (m_effect != null) SystemPool.Despawn(m_effect);
        m_effect = null;
        Player body = GetComponent<Player>();
        if (body != null) body.OnUninhabitAI();
        if (pd != null && Singleton<SystemLevel>.HasInstance()) SystemLevel.Get.SpawnGhost(pd, transform.position, 0f);
    }
}
