// Stand-in for the game's DamageEffect: a spawned hitbox that damages what it touches.
using System;
using System.Collections.Generic;
using UnityEngine;

public class DamageEffect : MonoBehaviour
{
    private float m_damage = 1f;
    private float m_damageRate;
    private float m_knockbackMultiplier = 1f;
    private Status m_status;
    private float m_statusChance;
    private Status m_statusFinal;
    private float m_statusChanceFinal;
    private float m_stunTime;
    private bool m_collisionOnAtStart = true;
    private bool m_nullifyable = true;
    public List<ContactData> m_contactData = new List<ContactData>();
    public GameObject m_spawnOnHit;
    private DamageSource m_source;
    private bool m_damageOn;
    private List<Collider> m_ignored = new List<Collider>();
    private Dictionary<GameObject, float> m_lastHit = new Dictionary<GameObject, float>();

    private void OnEnable()
    {
        m_damageOn = m_collisionOnAtStart;
        m_statusFinal = m_status;
        m_statusChanceFinal = m_statusChance;
        m_lastHit.Clear();
        m_ignored.Clear();
    }

    public void MsgSetSpawner(DamageSource source)
    {
        m_source = source;
    }

    public DamageSource GetSource()
    {
        return m_source;
    }

    public void AnimDamageOn()
    {
        m_damageOn = true;
    }

    public void AnimDamageOff()
    {
        m_damageOn = false;
    }

    public void IgnoreCollider(Collider collider)
    {
        if (collider != null && !m_ignored.Contains(collider)) m_ignored.Add(collider);
    }

    // What its collider overlaps (on the screen plane) it touches; the owner is never touched.
    private void Update()
    {
        if (!m_damageOn) return;
        Collider mine = GetComponent<Collider>();
        if (mine == null || !mine.enabled) return;
        Bounds b = mine.bounds;
        GameObject owner = m_source != null ? m_source.m_sourceOwner : null;
        foreach (Health h in UnityEngine.Object.FindObjectsOfType<Health>())
        {
            if (h.gameObject == gameObject || h.gameObject == owner) continue;
            Collider c = h.GetComponent<Collider>();
            if (c == null || !c.enabled || m_ignored.Contains(c)) continue;
            Bounds o = c.bounds;
            if (b.min.x <= o.max.x && b.max.x >= o.min.x && b.min.y <= o.max.y && b.max.y >= o.min.y) Contact(h.gameObject);
            if (!gameObject.activeInHierarchy) return;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other != null && !m_ignored.Contains(other)) Contact(other.gameObject);
    }

    // This hitbox touches a body: hit it once (or once per damage rate).
    public bool Contact(GameObject target)
    {
        if (!m_damageOn || target == null) return false;
        float last;
        if (m_lastHit.TryGetValue(target, out last) && (m_damageRate <= 0f || Time.time - last < m_damageRate)) return false;
        Health h = target.GetComponent<Health>();
        if (h == null) return false;
        Vector2 dir = (Vector2)target.transform.position - (Vector2)transform.position;
        DamageInfo info = new DamageInfo(m_damage, m_knockbackMultiplier, m_stunTime, dir.sqrMagnitude > 0f ? dir.normalized : Vector2.zero, m_source);
        if (m_statusFinal != null && UnityEngine.Random.value < m_statusChanceFinal) info.m_status = m_statusFinal;
        ContactData cd = m_contactData.Count > 0 ? m_contactData[0] : null;
        // The contact counts whether the hit landed or was blocked.
        bool landed = h.Damage(info, cd != null && cd.m_hitFriendly);
        m_lastHit[target] = Time.time;
        if (!landed) return false;
        // The hitbox hears of its own contact (its owner heard it from the hit).
        if (m_source == null || m_source.m_sourceOwner != gameObject) SendMessage("MsgOnAttackContact", info, SendMessageOptions.DontRequireReceiver);
        GameObject puff = cd != null && cd.m_spawnOnHit != null ? cd.m_spawnOnHit : m_spawnOnHit;
        if (puff != null) SystemPool.Spawn(puff, target.transform.position);
        if (cd != null && cd.m_destroyOnHit) SystemPool.Despawn(gameObject);
        return true;
    }
}
