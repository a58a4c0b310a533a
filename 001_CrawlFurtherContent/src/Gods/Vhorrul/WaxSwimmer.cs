using UnityEngine;
using CrawlFurther.Util;
using CrawlFurther.Content;

namespace CrawlFurther.Content.Gods.Vhorrul;
/// The base for things that swim through the wax.
///
/// While swimming it is invincible, uses its swim clips and moves faster. A fire
/// close by drives it out of the wax and hurts it.
public class WaxSwimmer : VhorrulBehaviour
{
    public const float SwimSpeed = 1.4f;
    /// What a flame right under it costs, and how long it waits afterwards.
    public const float BurnOut = 0.5f, Dry = 1.5f, Resurface = 0.4f;
    const string Source = "VhSwim";
    public static exSpriteAnimClip SwimIdle, SwimRun;

    bool m_swimming;
    float m_wait;
    /// Which clips this one swims with.
    protected virtual exSpriteAnimClip SwimIdleClip => SwimIdle;
    protected virtual exSpriteAnimClip SwimRunClip => SwimRun;

    protected override void OnEnable() { base.OnEnable(); m_swimming = false; m_wait = 0; }
    protected override void OnDisable() { Surface(); base.OnDisable(); }
    protected bool Swimming => m_swimming;

    protected virtual void Update()
    {
        if (!Alive) { Surface(); return; }          // a swimmer must never be left hidden and untargetable
        m_wait -= Time.deltaTime;

        if (m_swimming)
        {
            if (FireNear(7) != null) { Surface(); HurtSelf(BurnOut); m_wait = Dry; return; }
            if (InAttack || !InWax) { Surface(); m_wait = Resurface; }
            return;
        }

        if (m_wait <= 0 && !InAttack && InWax && FireNear(10) == null) Sink();
    }

    /// Hidden, untargetable, and nothing bites it.
    void Sink()
    {
        m_swimming = true;
        if (Hp != null) Hp.StartInvincibility(Source);
        SetStance(SwimIdleClip, SwimRunClip);
        SpeedScale(SwimSpeed);

        // Fade the shadow with the body.
        SendMessage("AnimShadowAlpha", 0f, SendMessageOptions.DontRequireReceiver);
    }

    protected void Surface()
    {
        if (!m_swimming) return;
        m_swimming = false;
        if (Hp != null) Hp.StopInvincibility(Source);
        SetStance(null, null);
        SpeedScale(1f);
        SendMessage("AnimShadowAlpha", 1f, SendMessageOptions.DontRequireReceiver);
    }
}
