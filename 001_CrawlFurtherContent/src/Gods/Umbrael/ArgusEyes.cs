using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael;

/// The Many-Eyed: *sees what approaches and turns it aside*.
///
/// Any hero shot that comes close to its eye is caught and turned away, and the
/// eye answers with a flourish. A caught shot that still lands on it does half
/// damage.
public class ArgusEyes : UmbraelBehaviour
{
    /// How far from the eye a shot is caught.
    public const float Range = 30;
    /// The height the eye watches from.
    public const float WingY = 18;
    public static exSpriteAnimClip CatchClip;

    readonly List<ParticleMotion> m_near = new();
    readonly HashSet<GameObject> m_caught = new();

    protected override void OnEnable() { base.OnEnable(); m_caught.Clear(); }

    void Update()
    {
        if (!Alive) return;
        Vector2 eye = Me + new Vector2(0, WingY);
        HeroShots.Near(eye, Range, m_near);
        foreach (var pm in m_near)
        {
            if (m_caught.Contains(pm.gameObject)) continue;   // one catch per shot
            m_caught.Add(pm.gameObject);
            HeroShots.Turn(pm, eye - (Vector2)pm.transform.position);
            Flourish(CatchClip);                              // the eye answers
            if (UmbraelFx.ArgusCatch != null) SystemPool.Spawn(UmbraelFx.ArgusCatch, Me);
        }
        if (m_caught.Count > 0)
            m_caught.RemoveWhere(g => g == null || !g.activeInHierarchy);
    }

    /// A caught shot does half damage.
    public override float HeroHitScale(DamageInfo d)
    {
        var src = d.m_source.m_source;
        return src != null && m_caught.Contains(src) ? 0.5f : 1;
    }

    /// It has been hit: forget that shot.
    public override void OnHeroHit(DamageInfo d)
    {
        var src = d.m_source.m_source;
        if (src != null) m_caught.Remove(src);
    }
}
