using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene;

/// <summary>
/// The Sower's strafe: it runs sideways across the hero's line while firing
/// needles at the hero, and each needle plants a seed of the same furrow.
/// </summary>
public class SowerFurrow : SylveneBehaviour {
    /// <summary>How far the strafe carries the Sower.</summary>
    public const float Span = 80f;
    public const float StrafeTime = 1.2f;

    /// <summary>The needle's flight speed, which sets how long it lives before it lands.</summary>
    public const float NeedleSpeed = 220f;

    // Needles fired over one strafe, evenly spaced in time.
    public const int Needles = 6;

    private static readonly Vector2 Muzzle = new Vector2(12, 10);

    public void ModSylStrafe() { if (Alive) { StartCoroutine(Strafe()); } }

    // The harvest: every seed this Sower planted bursts where it stands.
    public void ModSylHarvest() {
        if (!Alive) { return; }
        foreach (var s in Registered<SeedFx>.Snapshot()) {
            var src = s != null ? FxFactory.SourceOf(s.gameObject) : null;
            if (src != null && src.m_sourceOwner == gameObject) { s.Burst(); }
        }
    }

    private IEnumerator Strafe() {
        // Across the line to the hero, turned the other way when that side is blocked.
        int furrow = Orchard.NewFurrow();
        Vector2 a = HeroPos - Me;
        Vector2 across = new Vector2(-a.y, a.x).normalized;
        if (across.sqrMagnitude < 0.5f) { across = Vector2.up; }
        if (!ModUtil.Clear(Me, Me + across * Span * 0.5f)) { across = -across; }
        float speed = Span / StrafeTime;
        float t = 0f, next = 0f;
        int fired = 0;
        while (t < StrafeTime && Alive) {
            Push(across * speed, 0.08f);
            Monster.FaceHero();
            if (t >= next && fired < Needles) { Fire(furrow); fired++; next += StrafeTime / Needles; }
            t += Time.deltaTime;
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);
        Furrow.Close(furrow);
    }

    private void Fire(int furrow) {
        if (SylveneFx.StrafeNeedle == null) { return; }
        Vector2 from = Me + new Vector2(Muzzle.x * Side, Muzzle.y), at = HeroPos;
        var needle = FxFactory.SpawnOwned(SylveneFx.StrafeNeedle, from, Own, AngleTo(from, at));
        if (needle == null) { return; }
        var fx = needle.GetComponent<Effect>();
        if (fx != null) { R.Set(fx, "m_destroyAfterTime", Mathf.Clamp((at - from).magnitude / NeedleSpeed, 0.08f, 0.5f)); }
        var planter = needle.GetComponent<PlantOnEnd>();
        if (planter != null) { planter.furrow = furrow; }
    }

}
