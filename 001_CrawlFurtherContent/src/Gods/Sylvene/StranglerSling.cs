using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene;

/// <summary>
/// The Strangler's ranged attack. With no seed within reach it is an empty
/// lash. With a seed in reach it plucks the seed and throws it at the hero,
/// as a pod when the seed was ripe and as a bare seed otherwise.
/// </summary>
public class StranglerSling : SylveneBehaviour {
    /// <summary>How near a seed has to be for the lasso clip to show.</summary>
    public const float Reach = 50f;

    public static exSpriteAnimClip LassoClip;
    public static exSpriteAnimClip LashClip;

    private bool m_ripe, m_caught;

    protected override void OnEnable() { base.OnEnable(); m_caught = false; }

    private void Update() {
        if (!Alive || InAttack) { return; }
        SetSpecialClip(Nearest() != null ? LassoClip : LashClip);
    }

    private SeedFx Nearest() { return Registered<SeedFx>.Nearest(Me, Reach); }

    /// <summary>Catches the nearest seed, before the toss.</summary>
    public void ModSylCatch() {
        var seed = Registered<SeedFx>.Nearest(Me, 60f);
        m_caught = seed != null;
        // Ripe or not, the seed comes off: a bare seed is thrown the way a
        // ripe pod is.
        m_ripe = m_caught && seed.Pluck();
    }

    /// <summary>The empty lash, with nothing caught.</summary>
    public void ModSylLash() { m_caught = false; ModSylSling(); }

    /// <summary>The toss: throws what was caught at the hero, or lashes empty.</summary>
    public void ModSylSling() {
        if (!Alive) { return; }
        var to = HeroPos;
        Vector2 release = Me + new Vector2(Release.x * Side, Release.y);
        float angle = AngleTo(release, to);
        if (!m_caught) {
            // The empty lash.
            if (SylveneFx.LassoLash != null) {
                FxFactory.SpawnOwned(SylveneFx.LassoLash, release, Own, AngleTo(Me + new Vector2(0, 8), to));
            }
            return;
        }

        // The pod or the bare seed, whichever was in hand.
        var prefab = m_ripe ? SylveneFx.PodSling : SylveneFx.SeedSling;
        var go = prefab != null ? FxFactory.SpawnOwned(prefab, release, Own, angle) : null;
        var fx = go != null ? go.GetComponent<Effect>() : null;
        if (fx != null) { R.Set(fx, "m_destroyAfterTime", Mathf.Clamp((to - release).magnitude / 190f, 0.08f, 0.9f)); }

        m_caught = false;
    }

    /// <summary>Hand point in facing-right space, forward and near the ground.</summary>
    private static readonly Vector2 Release = new Vector2(17f, 19f);
}
