/*
 * Delayed echo damage. WpnRiftFx passes each contact's damage to a WpnRiftMark on the victim. The
 * mark adds it up, starts a timer and marker on the first hit, and then hits the victim as the
 * hero for a share of the total.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Weapons
{
/// Each hit the weapon lands is stored on the victim as a rift mark.
public class WpnRiftFx : MonoBehaviour
{
    void MsgOnAttackContact(DamageInfo d)
    {
        if (d == null || d.m_victim == null) return;
        WpnRiftMark.Add(d.m_victim, d.m_amount);
    }
}

/// Collects the damage dealt to its victim and, a moment after the first hit,
/// snaps for a share of it.
public class WpnRiftMark : MonoBehaviour
{
    public const float Delay = 0.8f;
    public const float Share = 0.35f;

    float m_stored;
    float m_timer;
    bool m_armed;
    GameObject m_mark;

    /// <summary>
    /// Ignores dead victims and non-positive amounts, and adds the mark on demand.
    /// </summary>
    public static void Add(GameObject v, float amount)
    {
        Health h = v.GetComponent<Health>();
        if (h == null || !h.IsAlive() || amount <= 0f) return;
        (v.GetComponent<WpnRiftMark>() ?? v.AddComponent<WpnRiftMark>()).Store(amount);
    }

    void Store(float amount)
    {
        m_stored += amount;
        // Later hits while armed only add damage; the timer is not extended. 10 then 6 snaps for
        // 16×0.35 = 5.6.
        if (m_armed) return;
        m_armed = true;
        m_timer = Delay;
        m_mark = WpnUtil.Spawn(WeaponFx.RiftMark, (Vector2)transform.position + new Vector2(0f, 7f), null, 0f);
        ModAttach.Front(m_mark, gameObject, 0.03f);
    }

    void Update()
    {
        if (!m_armed) return;
        // Keeps the marker 7 units above the victim and keeps its z.
        if (m_mark != null && m_mark.activeInHierarchy)
            m_mark.transform.position = new Vector3(transform.position.x, transform.position.y + 7f, m_mark.transform.position.z);
        m_timer -= Time.deltaTime;
        if (m_timer > 0f) return;
        // Read before Clear, which zeroes the total.
        float amount = m_stored * Share;
        Clear();
        WpnUtil.Spawn(WeaponFx.RiftSnap, (Vector2)transform.position + new Vector2(0f, 7f), null, 0f);
        WpnUtil.Hit(gameObject, amount, Vector2.zero, 0f, null);
    }

    void Clear()
    {
        m_armed = false;
        m_stored = 0f;
        if (m_mark != null && m_mark.activeInHierarchy) SystemPool.Despawn(m_mark);
        m_mark = null;
    }

    /// <summary>
    /// Stored damage is dropped when the victim is disabled.
    /// </summary>
    void OnDisable() { Clear(); }
}
}
