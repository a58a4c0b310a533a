using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene;

/// <summary>
/// A seed in the ground. It grows for growTime, twice as fast while tended, and
/// once ripe it bursts when the hero comes inside its trigger radius. It can be
/// hidden for a while, showing only a faint shimmer when the hero is close,
/// shaken loose into a burst, replanted, or plucked.
/// </summary>
public class SeedFx : Registered<SeedFx> {
    public float growTime = 2.5f;
    public float triggerRadius = 20f;
    public int furrow; // 0, not part of a strafing burst.

    // How close the hero has to be before a hidden seed shows its shimmer.
    private const float ShimmerRange = 30f;

    private float m_age;
    private float m_tendUntil;
    private float m_hiddenUntil;
    private float m_shakeUntil;

    private bool m_burst, m_shaking;
    private Vector3 m_rest;

    private exSprite m_sprite;
    private exSpriteAnimation m_anim;
    private GameObject m_shimmer;

    public bool Ripe { get { return m_age >= growTime; } }
    public bool Hidden { get { return Time.time < m_hiddenUntil; } }

    private void Awake() {
        m_sprite = GetComponent<exSprite>();
        m_anim = GetComponent<exSpriteAnimation>();
    }

    protected override void OnEnable() {
        base.OnEnable();
        m_age = 0f; m_tendUntil = 0f; m_hiddenUntil = 0f;
        m_shaking = false; m_burst = false; furrow = 0;
        SetAlpha(1f);
    }
    protected override void OnDisable() {
        base.OnDisable();
        DropShimmer();
    }

    private void Update() {
        if (m_burst) { return; }
        float rate = Time.time < m_tendUntil ? 2f : 1f; // Tended, the pod forces.

        if (!Ripe) { m_age += Time.deltaTime * rate; }
        // Every frame, so the growth animation drops back to normal speed once a
        // tend wears off.
        var state = m_anim != null ? m_anim.GetCurrentAnimation() : null;
        if (state != null) { state.speed = Ripe ? 1f : rate; }

        if (m_shaking) {
            transform.position = m_rest + new Vector3((Time.frameCount / 2) % 2 == 0 ? 0.6f : -0.6f, 0f, 0f);
            if (Time.time >= m_shakeUntil) { transform.position = m_rest; Burst(); }
            return;
        }

        UpdateHidden();
        if (!Ripe) { return; }

        var hero = ModUtil.Hero();
        float trigger = Orchard.HeroDusted ? Mathf.Max(triggerRadius, Orchard.DustedRadius) : triggerRadius;
        if (hero != null && ((Vector2)hero.transform.position - Pos).sqrMagnitude < trigger * trigger) { Burst(); }
    }

    /// <summary>Grows the seed at double speed for the given number of seconds.</summary>
    public void Tend(float seconds) {
        m_tendUntil = Mathf.Max(m_tendUntil, Time.time + seconds);
    }

    /// <summary>Starts the seed's growth over where it stands.</summary>
    public void Replant() {
        if (m_burst) { return; }
        m_age = 0f;
        // Rewound too, so the growth animation restarts with the age.
        var state = m_anim != null ? m_anim.GetCurrentAnimation() : null;
        if (state != null && state.clip != null) { m_anim.Play(state.clip, 0); }
    }

    public void Hide(float seconds) {
        m_hiddenUntil = Mathf.Max(m_hiddenUntil, Time.time + seconds);
        SetAlpha(0f);
    }

    /// <summary>Shows the seed, shakes it in place for the given seconds and then bursts it.</summary>
    public void ShakeLoose(float seconds) {
        if (m_burst || m_shaking) { return; }
        m_shaking = true; m_rest = transform.position;
        m_shakeUntil = Time.time + seconds;
        m_hiddenUntil = 0f; SetAlpha(1f);
        DropShimmer();
    }

    /// <summary>
    /// Takes the seed out of the ground without bursting it.
    /// Returns whether it was ripe.
    /// </summary>
    public bool Pluck() {
        bool ready = Ripe;
        if (m_burst) { return false; }
        m_burst = true;
        Registered<SeedFx>.All.Remove(this);
        SystemPool.Despawn(gameObject);
        return ready;
    }

    /// <summary>
    /// Bursts the pod where it stands and, if it belongs to a furrow, sets off
    /// the rest of that furrow.
    /// </summary>
    public void Burst() {
        if (m_burst) { return; }
        m_burst = true;
        if (m_shaking) { transform.position = m_rest; }
        var src = FxFactory.SourceOf(gameObject);
        if (SylveneFx.PodBurstBig != null) { FxFactory.SpawnOwned(SylveneFx.PodBurstBig, Pos, src, 0f); }
        Orchard.PodBurst(Pos);
        int f = furrow;
        Registered<SeedFx>.All.Remove(this);
        SystemPool.Despawn(gameObject);
        if (f != 0) { Orchard.BurstFurrow(f); }
    }

    /// <summary>
    /// While hidden the seed is invisible until the hero is close, then a faint
    /// shimmer shows over it. Once hidden ends the seed is fully visible again and
    /// the shimmer is dropped.
    /// </summary>
    private void UpdateHidden() {
        if (!Hidden) {
            if (m_sprite != null && m_sprite.color.a < 1f) { SetAlpha(1f); }

            DropShimmer();
            return;
        }
        var hero = ModUtil.Hero();
        bool close = hero != null && ((Vector2)hero.transform.position - Pos).sqrMagnitude < ShimmerRange * ShimmerRange;
        if (close && m_shimmer == null && SylveneFx.Shimmer != null) {
            m_shimmer = ModAttach.Spawn(SylveneFx.Shimmer, gameObject, new Vector2(0f, 2f), 0.03f, true);
            return;
        }

        if (!close) { DropShimmer(); }
    }

    private void DropShimmer() {
        if (m_shimmer == null) { return; }
        ModAttach.Drop(m_shimmer, gameObject);
        m_shimmer = null;
    }

    private void SetAlpha(float a) {
        if (m_sprite != null) { m_sprite.color = new Color(1f, 1f, 1f, a); }
    }
}
