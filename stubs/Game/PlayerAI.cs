// Stand-in for the game's PlayerAI: a monster's chase and attack choice.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAI : MonoBehaviour
{
    // One attack the AI may start: which, how eager, from how far, how often.
    [Serializable]
    private class Attack
    {
        public int m_attackId;
        public int m_attackPriority;
        public float m_attackRadius = 40f;
        public MinMaxRange m_attackCooldown = new MinMaxRange(1f, 2f);
        public bool m_facePlayer = true;
        public float m_nextTime;
    }

    private List<Attack> m_attacks = new List<Attack>();
    private Attack m_currentAttack;
    private float m_timeSinceAttack;
    private Vector2 m_faceDirection = Vector2.right;
    private MinMaxRange m_chaseStartRadius = new MinMaxRange(110f, 140f);
    private MinMaxRange m_chaseStopRadius = new MinMaxRange(20f, 30f);
    private float m_chaseMoveMultiplier = 1f;
    private bool m_chasing;
    private float m_moveRatio;

    private void Update()
    {
        m_timeSinceAttack += Time.deltaTime;
        Player me = GetComponent<Player>();
        GameObject hero = SystemLevel.GetHeroObject();
        Health health = GetComponent<Health>();
        if (me == null || hero == null || me.GetInAttackState() || me.GetState() == Player.ePlayerState.Stunned || (health != null && health.IsDead()))
        {
            m_moveRatio = 0f;
            return;
        }
        Vector2 to = (Vector2)hero.transform.position - (Vector2)transform.position;
        float dist = to.magnitude;
        if (dist > 0.01f) m_faceDirection = to / dist;
        if (!m_chasing && dist <= m_chaseStartRadius.m_max) m_chasing = true;
        if (m_chasing && dist <= m_chaseStopRadius.m_min) m_chasing = false;
        m_moveRatio = m_chasing ? m_chaseMoveMultiplier : 0f;
        int id = GetAttackToStart();
        if (id >= 0)
        {
            m_currentAttack = m_attacks.Find(a => a.m_attackId == id);
            m_timeSinceAttack = 0f;
            me.SetState(Player.ePlayerState.Attack);
        }
    }

    // The attack to start now: the most eager one in reach and off cooldown, else -1.
    private int GetAttackToStart()
    {
        GameObject hero = SystemLevel.GetHeroObject();
        if (hero == null) return -1;
        float dist = ((Vector2)hero.transform.position - (Vector2)transform.position).magnitude;
        Attack best = null;
        foreach (Attack a in m_attacks)
            if (a != null && dist <= a.m_attackRadius && Time.time >= a.m_nextTime
                && (best == null || a.m_attackPriority > best.m_attackPriority)) best = a;
        if (best == null) return -1;
        best.m_nextTime = Time.time + best.m_attackCooldown.GetRandom();
        return best.m_attackId;
    }

    public int GetCurrentAttackId()
    {
        return m_currentAttack != null ? m_currentAttack.m_attackId : -1;
    }

    // Whether the attack chosen turns the body to the hero as it starts.
    public bool GetFacePlayer()
    {
        return m_currentAttack != null && m_currentAttack.m_facePlayer;
    }

    public float GetMoveRatio()
    {
        return m_moveRatio;
    }

    public Vector2 GetFaceDirection()
    {
        return m_faceDirection;
    }
}
