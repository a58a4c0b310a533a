using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora;

/// <summary>Shell Hermit: the shell skill is a guard - each hit rings the bell at its feet, and the chime has a gap - and standing in brine is the upgrade (the full shell, with its own figure), spent on the next shell as a well.</summary>
public class HermitBell : BelBehaviour
{
    public const float Guard = 1.5f, Taken = 0.33333334f;
    /// <summary>One chime per this much: a burst of hits is one ringing, not a racket.</summary>
    public const float PealGap = 0.3f;
    /// <summary>Full shell: idle and run while it stands in the brine.</summary>
    public static exSpriteAnimClip FullIdle;
    public static exSpriteAnimClip FullRun;
    float m_guard, m_gap, m_scan;
    bool m_full;

    protected override void OnEnable()
    {
        base.OnEnable();
        m_guard = 0;
        m_gap = 0;
        m_full = false;
    }

    public void BelShellOn()
    {
        m_guard = Guard;
        Ring();
        if (!m_full) return;
        SetFull(false);
        BelTide.Well(Feet, Own);
    }

    public void BelShellOff() { m_guard = 0; }

    public override float HeroHitScale(DamageInfo d)
    {
        return m_guard > 0 ? Taken : 1f;
    }

    // A hit from the hero on the guard rings the bell.
    public override void OnHeroHit(DamageInfo d)
    {
        if (m_guard > 0) Ring();
    }

    void Ring()
    {
        if (BelMoraFx.Peal == null || m_gap > 0) return;
        m_gap = PealGap;
        FxFactory.SpawnOwned(BelMoraFx.Peal, Feet, Own);
    }

    void SetFull(bool full)
    {
        m_full = full;
        SetStance(full ? FullIdle : null, full ? FullRun : null);
    }

    void Update()
    {
        if (m_gap > 0) m_gap -= Time.deltaTime;
        if (m_guard > 0) m_guard -= Time.deltaTime;
        if (!Alive || m_full) return;
        m_scan -= Time.deltaTime;
        if (m_scan > 0) return;
        m_scan = 0.2f;
        if (BelWater.InBrine(Feet)) SetFull(true);
    }
}
