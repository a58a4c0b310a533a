using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul;

/// The Coil: the wyrm circles the hero once, laying flames along its path, then
/// faces the centre, lets the flames glow as a warning and closes them in.
public class WyrmCoil : WaxSwimmer
{
    public const float Radius = 34;
    public const float Lap = 1.2f;
    public const float Warn = 0.3f;
    public const float Tighten = 0.6f;
    public const float FlameEvery = 20;
    public static exSpriteAnimClip CoilLoop;
    public static exSpriteAnimClip WyrmSwim;
    public static exSpriteAnimClip WyrmSwimRun;

    /// The wyrm swims with its own clips.
    protected override exSpriteAnimClip SwimIdleClip => WyrmSwim;
    protected override exSpriteAnimClip SwimRunClip => WyrmSwimRun;

    readonly List<GameObject> m_ring = new();
    bool m_coiling;

    protected override void OnDisable()
    {
        m_ring.Clear();
        if (m_coiling && Body != null) Body.AnimCollideOn();
        m_coiling = false;
        base.OnDisable();
    }

    public void VhCoil()
    {
        if (!Alive) return;
        Surface(); StopAllCoroutines(); StartCoroutine(Coil(HeroPos));
    }

    IEnumerator Coil(Vector2 centre)
    {
        m_ring.Clear();
        var src = Own;
        float a0 = AngleOf(Me - centre);
        float dir = Random.value < 0.5f ? 1 : -1;

        // No collisions while it circles.
        SendMessage("AnimCollideOff", SendMessageOptions.DontRequireReceiver);
        m_coiling = true;
        Hold(CoilLoop, Lap + Warn + 0.1f);
        float t = 0, laid = -FlameEvery;
        while (t < Lap && Alive)
        {
            t += Time.deltaTime;
            float a = a0 + dir * 360f * Mathf.Clamp01(t / Lap);
            Vector2 p = centre + new Vector2(Mathf.Cos(a * Mathf.Deg2Rad) * Radius,
                                             Mathf.Sin(a * Mathf.Deg2Rad) * Radius * 0.7f);
            // The ellipse may pass through a wall; only move to a safe point.
            ModUtil.Teleport(gameObject, ModUtil.SafePoint(centre, p, 6));
            if (Mathf.Abs(a - a0) - laid >= FlameEvery && VhorrulFx.CoilFlame != null)
            {
                laid += FlameEvery;
                var f = FxFactory.SpawnOwned(VhorrulFx.CoilFlame, transform.position, src);
                if (f != null) m_ring.Add(f);
            }
            yield return null;
        }
        SendMessage("AnimCollideOn", SendMessageOptions.DontRequireReceiver);
        m_coiling = false;
        if (!Alive) yield break;
        Monster.Face(centre);                      // toward the centre

        // The warning is the flames glowing; the tightening follows after Warn seconds.
        foreach (var f in m_ring)
            if (f != null && f.activeInHierarchy)
            { var c = f.GetComponent<VhCoilFx>(); if (c != null) c.Glow(); }
        yield return new WaitForSeconds(Warn);
        foreach (var f in m_ring)
            if (f != null && f.activeInHierarchy)
            { var c = f.GetComponent<VhCoilFx>(); if (c != null) c.Close(centre, Tighten, src); }
        m_ring.Clear();
    }
}
