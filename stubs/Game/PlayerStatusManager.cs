// Stand-in for the game's PlayerStatusManager: the statuses on one body, ticked each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerStatusManager
{
    private List<ActiveStatus> m_statuses = new List<ActiveStatus>();
    private GameObject m_gameObject;
    private PlayerData m_playerData;

    public PlayerStatusManager(GameObject gameObject, PlayerData playerData)
    {
        m_gameObject = gameObject;
        m_playerData = playerData;
    }

    public void SetPlayerData(PlayerData playerData)
    {
        m_playerData = playerData;
    }

    public ActiveStatus AddStatus(Status status, DamageSource damageSource, string tag)
    {
        if (status == null) return null;
        ActiveStatus active = null;
        if (!status.m_stacks)
            active = m_statuses.Find(s => s.m_data == status || (s.m_data != null && s.m_data.name == status.name));
        if (active != null)
        {
            active.m_timeActive = 0f;
            active.m_source = damageSource;
            return active;
        }
        active = new ActiveStatus { m_data = status, m_source = damageSource, m_tag = tag };
        m_statuses.Add(active);
        if (m_gameObject != null && status.m_effects != null)
            foreach (DamageEffectData d in status.m_effects)
                if (d != null && d.m_object != null)
                {
                    GameObject fx = SystemPool.Spawn(d.m_object, m_gameObject.transform.position);
                    if (fx != null)
                    {
                        if (d.m_attach) fx.transform.parent = m_gameObject.transform;
                        active.m_effects.Add(fx);
                    }
                }
        return active;
    }

    public void RemoveStatus(ActiveStatus activeStatus)
    {
        if (activeStatus == null || !m_statuses.Remove(activeStatus)) return;
        foreach (GameObject fx in activeStatus.m_effects) if (fx != null) SystemPool.Despawn(fx);
        activeStatus.m_effects.Clear();
    }

    public void RemoveStatus(Status status)
    {
        for (int i = m_statuses.Count - 1; i >= 0; i--)
            if (i < m_statuses.Count && m_statuses[i].m_data == status) RemoveStatus(m_statuses[i]);
    }

    public void RemoveAll()
    {
        for (int i = m_statuses.Count - 1; i >= 0; i--) RemoveStatus(m_statuses[i]);
    }

    public void Update()
    {
        for (int i = m_statuses.Count - 1; i >= 0; i--)
        {
            ActiveStatus s = m_statuses[i];
            s.m_timeActive += Time.deltaTime;
            s.m_timeSinceDamage += Time.deltaTime;
            Status d = s.m_data;
            if (d != null && d.m_damage > 0f && d.m_damageRate > 0f && s.m_timeSinceDamage >= d.m_damageRate)
            {
                s.m_timeSinceDamage = 0f;
                Health h = m_gameObject != null ? m_gameObject.GetComponent<Health>() : null;
                if (h != null)
                    h.Damage(new DamageInfo(d.m_damage, 0f, 0f, Vector2.zero, s.m_source) { m_isDamageFromStatus = true }, true);
            }
            if (i < m_statuses.Count && (d == null || s.m_timeActive >= d.m_duration)) RemoveStatus(s);
        }
    }

    public bool GetHasStatusWithClass(string statusClass)
    {
        return m_statuses.Exists(s => s.m_data != null && s.m_data.m_class == statusClass);
    }

    public bool GetPreventAttack()
    {
        return m_statuses.Exists(s => s.m_data != null && s.m_data.m_preventAttack);
    }

    public bool GetPreventMove()
    {
        return m_statuses.Exists(s => s.m_data != null && s.m_data.m_preventMove);
    }

    public List<PlayerModifier> GetModifiers(PlayerModifier.eType type)
    {
        List<PlayerModifier> list = new List<PlayerModifier>();
        foreach (ActiveStatus s in m_statuses)
            if (s.m_data != null && s.m_data.m_modifiers != null)
                foreach (PlayerModifier m in s.m_data.m_modifiers) if (m != null && m.m_modify == type) list.Add(m);
        return list;
    }

    public float Modify(PlayerModifier.eType type, float value)
    {
        foreach (PlayerModifier m in GetModifiers(type)) value = m.Apply(value);
        return value;
    }
}
