// Stand-in for the game's Health: a body's health, its hits, heals, invincibility and death.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Health : MonoBehaviour
{
    private float m_healthMax = 3f;
    private float m_healthMaxFinal = 3f;
    private float m_healthCurrent = 3f;
    private bool m_vulnerable;
    private float m_vulnerableDamageMult = 2f;
    private TimedList<string> m_invincibilityList = new TimedList<string>();
    private float m_damageResistanceFinal = 1f;
    private float m_damageResistanceModifiers = 1f;
    private float m_maxDamagePerHit;
    private ValueModifierStack m_maxHealthModifierQueued;
    private eAllowedDamageSource m_allowedDamageSource = eAllowedDamageSource.Any;
    private bool m_flashOnHit = true;
    private float m_spawnInvulnerableTime;
    private bool m_dead;

    private void OnEnable()
    {
        ResetHealth();
    }

    public void ResetHealth()
    {
        m_healthMaxFinal = m_healthMax;
        m_healthCurrent = m_healthMaxFinal;
        m_dead = false;
        m_invincibilityList.Clear();
        if (m_spawnInvulnerableTime > 0f) m_invincibilityList.Add("spawn", m_spawnInvulnerableTime);
    }

    private void Update()
    {
        if (m_maxHealthModifierQueued != null)
        {
            float before = m_healthMaxFinal;
            m_healthMaxFinal = m_maxHealthModifierQueued.Modify(m_healthMax);
            m_healthCurrent = Mathf.Clamp(m_healthCurrent + (m_healthMaxFinal - before), 0f, m_healthMaxFinal);
            m_maxHealthModifierQueued = null;
        }
        UpdateDamageResistance();
        m_invincibilityList.Update();
    }

    // The resistance its player's modifiers and statuses give joins the final one when it changes.
    private void UpdateDamageResistance()
    {
        Player p = GetComponent<Player>();
        if (p == null || p.GetStatusManager() == null) return;
        PlayerData pd = p.GetPlayerData();
        float r = pd != null && pd.GameData != null ? pd.GameData.Modify(PlayerModifier.eType.DamageResistance, 1f) : 1f;
        r = p.GetStatusManager().Modify(PlayerModifier.eType.DamageResistance, r);
        if (r <= 0f || r == m_damageResistanceModifiers) return;
        m_damageResistanceFinal *= r / m_damageResistanceModifiers;
        m_damageResistanceModifiers = r;
    }

    // Whether a hit from this source may land on this body.
    public bool CanDamage(DamageSource source, bool hitFriendly)
    {
        if (m_dead || !m_invincibilityList.Empty()) return false;
        if (m_allowedDamageSource == eAllowedDamageSource.DamagableProp
            && (source == null || source.m_sourceOwner == null || source.m_sourceOwner.GetComponent<Prop>() == null))
            return false;
        if (source != null && GetComponent<Boss>() != null) // the boss takes the hero side's hits only
        {
            Player by = source.m_sourceOwner != null ? source.m_sourceOwner.GetComponent<Player>() : null;
            return by != null ? by.GetIsHero() : source.m_sourcePlayer != null && source.m_sourcePlayer.IsHero;
        }
        if (source == null || hitFriendly) return true;
        GameObject owner = source.m_sourceOwner;
        if (owner == gameObject) return false;
        Player me = GetComponent<Player>();
        Player them = owner != null ? owner.GetComponent<Player>() : null;
        if (me != null && them == null && owner != null && owner.GetComponent<Boss>() != null) return me.GetIsHero(); // and its blows the hero side only
        if (me == null || them == null) return true;
        return me.GetIsHero() != them.GetIsHero();
    }

    // Takes the hit off this body's health; true when it landed.
    public bool Damage(DamageInfo damage, bool hitFriendly = false)
    {
        if (damage == null || !CanDamage(damage.m_source, hitFriendly)) return false;
        damage.m_victim = gameObject;
        float amount = damage.m_amount;
        if (damage.m_source != null && damage.m_source.m_damageMod != null) amount = damage.m_source.m_damageMod.Modify(amount);
        if (m_damageResistanceFinal > 0f) amount /= m_damageResistanceFinal;
        if (m_vulnerable) amount *= m_vulnerableDamageMult;
        if (m_maxDamagePerHit > 0f) amount = Mathf.Min(amount, m_maxDamagePerHit);
        m_healthCurrent = Mathf.Max(0f, m_healthCurrent - amount);
        if (damage.m_source != null && damage.m_source.m_sourceOwner != null && !damage.m_isDamageFromStatus)
            damage.m_source.m_sourceOwner.SendMessage("MsgOnAttackContact", damage, SendMessageOptions.DontRequireReceiver);
        if (damage.m_status != null)
        {
            Player p = GetComponent<Player>();
            if (p != null) p.AddStatus(damage.m_status, damage.m_source, damage.m_status.name);
        }
        if (m_healthCurrent <= 0f) Kill(damage);
        else SendMessage("OnDamaged", damage, SendMessageOptions.DontRequireReceiver);
        return true;
    }

    public bool DamageNoSource(float amount)
    {
        return Damage(new DamageInfo(amount, 0f, 0f, Vector2.zero, null), true);
    }

    public void InstaKill(DamageInfo damage)
    {
        if (m_dead) return;
        m_healthCurrent = 0f;
        if (damage != null) damage.m_victim = gameObject;
        Kill(damage);
    }

    public void Suicide()
    {
        InstaKill(new DamageInfo(m_healthCurrent, 0f, 0f, Vector2.zero, new DamageSource(gameObject)));
    }

    private void Kill(DamageInfo damage)
    {
        m_dead = true;
        SendMessage("OnKilled", damage, SendMessageOptions.DontRequireReceiver);
    }

    public void Heal(float amount)
    {
        if (m_dead) return;
        m_healthCurrent = Mathf.Min(m_healthMaxFinal, m_healthCurrent + amount);
    }

    public void ChangeHealth(float health)
    {
        m_healthCurrent = Mathf.Clamp(health, 0f, m_healthMaxFinal);
        if (m_healthCurrent <= 0f && !m_dead) Kill(null);
    }

    public void StartInvincibility(string source)
    {
        m_invincibilityList.Add(source);
    }

    public void StartInvincibility(string source, float time)
    {
        m_invincibilityList.Add(source, time);
    }

    public void StopInvincibility(string source)
    {
        m_invincibilityList.Remove(source);
    }

    public void AnimVulnerableOn()
    {
        m_vulnerable = true;
    }

    public void AnimVulnerableOff()
    {
        m_vulnerable = false;
    }

    public bool IsAlive()
    {
        return !m_dead;
    }

    public bool IsDead()
    {
        return m_dead;
    }

    public float GetHealthCurrent()
    {
        return m_healthCurrent;
    }

    public float GetHealthMax()
    {
        return m_healthMaxFinal;
    }

    public float GetHealthRatio()
    {
        return m_healthMaxFinal > 0f ? m_healthCurrent / m_healthMaxFinal : 0f;
    }

    public float GetDamageResistance()
    {
        return m_damageResistanceFinal;
    }
}
