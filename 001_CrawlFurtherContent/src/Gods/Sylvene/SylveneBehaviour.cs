using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene; // Shared hooks for the four tree behaviours.

/// <summary>
/// Shared helpers for the Sylvene monsters: swapping the idle and run clips,
/// holding a clip, swapping the special attack's clip, scaling and pushing the
/// movement, and hooks for hits landed on the hero.
/// </summary>
public abstract class SylveneBehaviour : MonsterBehaviour {
    private Attacks m_attacks;
    private exSpriteAnimClip m_idle, m_run, m_special;

    // The special attack's data, cached the first time its clip is swapped.
    private AttackData m_specialData;

    protected Player Body { get; private set; }
    protected Health Hp { get; private set; }
    protected PlayerMovement Move { get; private set; }
    protected exSpriteAnimation Anim { get; private set; }

    protected override void Awake() {
        base.Awake();
        Body = GetComponent<Player>();
        Hp = GetComponent<Health>();
        Move = GetComponent<PlayerMovement>();
        Anim = GetComponent<exSpriteAnimation>();
        m_attacks = Body != null ? R.Get<Attacks>(Body, "m_playerAttacks") : null;
        if (Body != null) {
            m_idle = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
            m_run = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
        }
    }

    protected virtual void OnEnable() {
        SetStance(null, null);
        // Put the special attack's original clip back.
        if (m_specialData != null && m_special != null) { m_specialData.m_animationFront = m_special; }
        m_specialData = null;
        NextBasic(0);
        SpeedScale(1f);
    }
    protected virtual void OnDisable() { StopAllCoroutines(); }

    public bool Alive { get { return Monster != null && Monster.Alive; } }
    protected Vector2 Me { get { return transform.position; } }
    protected Vector2 HeroPos { get { return Monster.HeroPos; } }
    protected DamageSource Own { get { return Monster.OwnSource(); } }
    protected Vector2 Face { get { var f = Move != null ? Move.GetFaceDirection() : Vector2.right; return f.sqrMagnitude > .01f ? f.normalized : Vector2.right; } }
    protected float Side { get { return Face.x >= 0 ? 1 : -1; } }
    protected bool InAttack { get { return Body != null && Body.GetInAttackState(); } }

    protected static float AngleTo(Vector2 from, Vector2 to) { var d = to - from; return d.sqrMagnitude < .01f ? 0 : Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg; }
    protected static bool Near(Vector2 a, Vector2 b, float r) { return (a - b).sqrMagnitude < r * r; }

    /// <summary>Adds the clip to the animation when it is missing, so it can be played by name.</summary>
    protected void Ensure(exSpriteAnimClip clip) {
        if (clip != null && Anim != null && Anim.GetAnimation(clip.name) == null) { Anim.AddAnimation(clip); }
    }

    // Null reverts to the Player's own clips.
    protected void SetStance(exSpriteAnimClip idle, exSpriteAnimClip run) {
        if (Body == null) { return; }
        idle = idle ?? m_idle; run = run ?? m_run;
        if (idle == null || run == null) { return; }
        var ci = R.Get<exSpriteAnimClip>(Body, "m_animationIdle");
        var cr = R.Get<exSpriteAnimClip>(Body, "m_animationRun");
        if (ci == idle && cr == run) { return; }
        Ensure(idle); Ensure(run);
        R.Set(Body, "m_animationIdle", idle);
        R.Set(Body, "m_animationRun", run);
        if (Anim == null || !gameObject.activeInHierarchy) { return; }
        var state = Body.GetState();
        if (state == Player.ePlayerState.Idle && ci != null && Anim.IsPlaying(ci.name)) { Anim.Play(idle.name); }
        else if (state == Player.ePlayerState.Run && cr != null && Anim.IsPlaying(cr.name)) { Anim.Play(run.name); }
    }

    protected void Hold(exSpriteAnimClip clip, float seconds) {
        if (Body == null || !Alive) { return; }
        Body.Stun(seconds, true);
        if (clip != null && Anim != null) { Ensure(clip); Anim.Play(clip.name); }
    }

    /// <summary>Plays a status animation, only while idle or running.</summary>
    protected void Flourish(exSpriteAnimClip clip) {
        if (Body == null || clip == null || !Alive) { return; }
        var state = Body.GetState();
        if (state != Player.ePlayerState.Idle && state != Player.ePlayerState.Run) { return; }
        Body.StartStatusAnimation(clip);
    }

    protected void NextBasic(int index) { if (m_attacks != null) { m_attacks.SetNextAttackOverride(index); } }

    /// <summary>
    /// Swaps the special attack's front clip. The original clip is captured the
    /// first time, and null puts it back.
    /// </summary>
    protected void SetSpecialClip(exSpriteAnimClip clip) {
        if (m_attacks == null || !m_attacks.GetInitialised()) { return; }
        if (m_specialData == null) {
            m_specialData = m_attacks.GetSpecialAttackData();
            if (m_specialData == null) { return; }
            if (m_special == null) { m_special = m_specialData.m_animationFront; }
        }
        clip = clip ?? m_special;
        Ensure(clip);
        m_specialData.m_animationFront = clip;
    }

    /// <summary>Scales the movement speed; 1 resets it.</summary>
    protected void SpeedScale(float k) {
        if (Move == null) { return; }
        if (Mathf.Abs(k - 1f) < 0.001f) { Move.ResetSpeedMultiplier(); return; }
        Move.SetSpeedMultiplier(k);
    }

    protected void Push(Vector2 velocity, float seconds) {
        if (Move != null && Move.enabled) { Move.Push(velocity, seconds); }
    }

    /// <summary>Both scale seams the player's incoming damage runs through, at 1 unless a tree overrides the one it means to touch.</summary>
    public virtual float HeroHitScale(DamageInfo d) { return 1f; }
    public virtual float KnockScale(DamageInfo d) { return 1f; }

    public virtual void OnHeroHit(DamageInfo d) { }

    /// <summary>OnAttackContact, only on landed hits against the hero.</summary>
    private void MsgOnAttackContact(DamageInfo d) {
        if (d == null || d.m_victim == null || !Alive || d.m_victim != ModUtil.Hero()) { return; }
        OnHitHero(d);
    }

    protected virtual void OnHitHero(DamageInfo d) { }

    /// <summary>The name of the object a hit came from, or an empty string.</summary>
    protected static string Dealt(DamageInfo d) { var s = d != null && d.m_source != null ? d.m_source.m_source : null; return s != null ? s.name : ""; }
}
