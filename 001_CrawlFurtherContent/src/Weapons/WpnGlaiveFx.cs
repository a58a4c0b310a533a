using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Weapons
{
/// The swing throws a glaive: it flies along the wielder's facing, hangs briefly,
/// then comes back to them. A wall stops it early.
public class WpnGlaiveFx : MonoBehaviour
{
    public const float OutSpeed = 330f;
    public const float OutTime = 0.30f;
    public const float Hang = 0.08f;
    public const float BackSpeed = 120f;
    public const float BackAccel = 520f;

    Vector2 m_dir;
    float m_t;
    float m_back;
    int m_phase;               // 0 out, 1 hang, 2 back
    bool m_init;
    Transform m_owner;

    public void Reset()
    {
        // Pooled effects are reused, so a reused glaive must not resume an old flight.
        m_init = false;
        m_phase = 0;
        m_t = 0f;
        m_back = BackSpeed;
        m_owner = null;
    }

    void MsgSetSpawner(DamageSource s)
    {
        Reset();
        if (s != null && s.m_sourceOwnerPlayer != null) m_owner = s.m_sourceOwnerPlayer.transform;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        Vector2 p = transform.position;
        if (!m_init) { m_dir = WpnUtil.Facing(transform).normalized; m_init = true; }
        m_t += dt;
        if (m_phase == 0)
        {
            float spd = Mathf.Lerp(OutSpeed, 30f, m_t / OutTime);
            Vector2 step = m_dir * spd * dt;
            if (!ModUtil.Clear(p, p + m_dir * Mathf.Max(6f, step.magnitude)))
            {
                WpnUtil.Spawn(WeaponFx.ImpWall("Moonglaive"), p + m_dir * 5f, null, 0f);
                m_phase = 2; m_t = 0f;
                return;
            }
            Move(p + step);
            if (m_t >= OutTime) { m_phase = 1; m_t = 0f; }
        }
        else if (m_phase == 1)
        {
            if (m_t >= Hang) { m_phase = 2; m_t = 0f; }
        }
        else
        {
            if (m_owner == null || !m_owner.gameObject.activeInHierarchy)
            {
                SystemPool.Despawn(gameObject);   // dead wielder: nothing to come back to
                return;
            }
            Vector2 to = (Vector2)m_owner.position + new Vector2(0f, 8f) - p;
            float d = to.magnitude;
            m_back += BackAccel * dt;
            if (d < 7f) { SystemPool.Despawn(gameObject); return; }
            Move(p + to / d * Mathf.Min(d, m_back * dt));
        }
    }

    void Move(Vector2 p)
    {
        transform.position = new Vector3(p.x, p.y, transform.position.z);
    }
}
}
