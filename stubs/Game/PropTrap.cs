// Stand-in for the game's PropTrap: a trap a monster player can fire at the hero.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PropTrap : Prop, IAttacksOwner
{
    private List<AttackData> m_attacks = new List<AttackData>();
    private List<DamageEffectData> m_attackDamageEffects = new List<DamageEffectData>();
    private Attacks.eAttackOrderType m_attackOrderType;
    private float m_comboResetTime = 1f;
    private bool m_directional;
    private float[] m_attackAnglesList = new float[0];
    private float m_attackAngleSnap;
    private float m_attackAngleInitial;
    private Vector2 m_attackSpawnNode;
    private float m_difficulty = 1f;
    private float m_actionableIndicatorOffset;
    private MinMaxRange[] m_directionAttackOverride = new MinMaxRange[0];
    private GameObject[] m_directionIndicatorOverride = new GameObject[0];
    private bool m_showIndicator;
    private float m_angle;
    private Attacks m_trapAttacks;

    private void Awake()
    {
        m_angle = m_attackAngleInitial;
        m_trapAttacks = new Attacks(this, m_attacks, m_attackDamageEffects, m_attackOrderType, m_comboResetTime);
    }

    public Attacks GetAttackComponent()
    {
        return m_trapAttacks;
    }

    // It offers itself to monster players only.
    public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
        return base.GetCanAction(actioner, altButton) && !actioner.IsHero;
    }

    // A monster player fires the trap.
    public override bool OnAction(Player actioner, bool altButton)
    {
        if (actioner == null || m_trapAttacks == null || actioner.GetIsHero()) return false;
        m_trapAttacks.Setup(m_attacks, m_attackDamageEffects, m_attackOrderType, m_comboResetTime);
        if (!m_trapAttacks.CanAttack(false) || !m_trapAttacks.StartAttack(-1)) return false;
        DamageEffectData d = m_trapAttacks.GetEffect(0);
        if (d != null) m_trapAttacks.SpawnEffect(d, 0);
        return true;
    }

    private void Update()
    {
        if (m_trapAttacks != null) m_trapAttacks.Update();
    }

    public void SetAngle(float angle)
    {
        if (!m_directional) return;
        m_angle = m_attackAngleSnap > 0f ? Mathf.Round(angle / m_attackAngleSnap) * m_attackAngleSnap : angle;
    }

    public Quaternion GetFaceRotation(int effectId)
    {
        return Quaternion.Euler(0f, 0f, m_angle);
    }

    public bool GetFlipped(int effectId)
    {
        return false;
    }

    public Vector2 GetAttackSpawnNode()
    {
        return (Vector2)transform.position + m_attackSpawnNode;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
