/*
 * Turns a moving shot hot once it changes direction sharply. The first moving frame records its
 * heading and base damage, and later frames compare headings. On a sharp turn the damage is raised
 * by Bonus and the hot clip plays. Disabling restores the base damage and default clip, and
 * enabling re-arms it.
 */
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael;

public class BankShotFx : MonoBehaviour
{
    public const float Bonus = 1.5f;
    ParticleMotion m_pm;
    DamageEffect m_de;
    Vector2 m_dir;
    float m_base;
    bool m_hot;
    bool m_init;

    void Awake() { m_pm = GetComponent<ParticleMotion>(); m_de = GetComponent<DamageEffect>(); }
    public void Arm() { m_init = false; m_hot = false; }
    void OnEnable() => Arm();
    void Update()
    {
        if (m_pm == null || m_hot) return;
        Vector2 v = m_pm.GetVelocity();
        if (v.sqrMagnitude < 1) return;
        if (!m_init)
        {
            m_dir = v.normalized; m_init = true;
            if (m_de != null) m_base = R.Get<float>(m_de, "m_damage");
            return;
        }
        // A dot above 0.85 means a turn of less than about 32 degrees since the last frame.
        // Following the heading lets a gradual curve pass without going hot.
        if (Vector2.Dot(m_dir, v.normalized) > 0.85f) { m_dir = v.normalized; return; }
        m_hot = true;
        if (m_de != null) R.Set(m_de, "m_damage", m_base * Bonus);
        var anim = GetComponent<exSpriteAnimation>();
        var hot = UmbraelFx.ShardHot;
        if (anim == null || hot == null) return;
        if (anim.GetAnimation(hot.name) == null) anim.AddAnimation(hot);
        anim.Play(hot.name);
    }
    void OnDisable()
    {
        if (m_hot && m_de != null) R.Set(m_de, "m_damage", m_base);
        var anim = GetComponent<exSpriteAnimation>();
        if (m_hot && anim != null && anim.defaultAnimation != null)
            anim.Play(anim.defaultAnimation.name);
        m_hot = false;
    }
}
