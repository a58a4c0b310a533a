using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora;

/// <summary>Blood Lamprey: a lunge that runs through brine hurts more, and latches - the critter rides at the hero's side and rasps if it holds on; a fast dodge or a hit shakes it off.</summary>
public class LampreyLatch : BelBehaviour
{
    public const float WetHit = 1.5f, Length = 1f, Side = 7f, DodgeSpeed = 150f;
    /// <summary>Held while latched.</summary>
    public static exSpriteAnimClip LatchedClip;
    bool m_wet, m_lunging;
    float m_latched;
    GameObject m_hero;
    Vector2 m_heroLast;

    protected override void OnEnable()
    {
        base.OnEnable();
        m_wet = false;
        m_lunging = false;
        m_latched = 0;
        m_hero = null;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        m_latched = 0;                                       // a latch does not survive the corpse
    }

    public void BelLungeOn()
    {
        m_lunging = true;
        m_wet = BelWater.InBrine(Feet);
    }

    public void BelLungeOff() { m_lunging = false; }

    public override float HitOnHeroScale(DamageInfo d)
    {
        return HitFrom(d, BelMoraFx.LampreyLunge) && m_lunging && m_wet ? WetHit : 1f;
    }

    public override void OnHitHero(DamageInfo d)
    {
        if (!HitFrom(d, BelMoraFx.LampreyLunge) || !m_lunging || m_latched > 0) return;
        m_hero = ModUtil.Hero();
        if (m_hero == null) return;
        m_heroLast = m_hero.transform.position;
        m_latched = Length;
        Hold(LatchedClip, Length + 0.1f);
    }

    // Any hit from the hero shears the latch off - the shake.
    public override void OnHeroHit(DamageInfo d)
    {
        if (m_latched > 0) Release(false);
    }

    void Update()
    {
        if (!Alive) return;
        // A lunge cut short (by its own latch, or a stun) never sends BelLungeOff.
        if (m_lunging && !InAttack) m_lunging = false;
        // A lunge that runs into brine on the way still counts as wet.
        if (m_lunging && !m_wet && BelWater.InBrine(Feet)) m_wet = true;
        if (m_latched <= 0) return;
        if (m_hero == null || !m_hero.activeInHierarchy) { Release(false); return; }
        Vector2 hp = m_hero.transform.position;
        float speed = (hp - m_heroLast).magnitude / Mathf.Max(0.001f, Time.deltaTime);
        m_heroLast = hp;
        if (speed > DodgeSpeed) { Release(false); return; }      // dodged clean
        // Ride at the hero's side, whichever side it is on.
        float s = Me.x <= hp.x ? -1 : 1;
        ModUtil.Teleport(gameObject, ModUtil.SafePoint(hp, hp + new Vector2(s * Side, 0), 1f));
        Monster.Face(hp);
        m_latched -= Time.deltaTime;
        if (m_latched <= 0) Release(true);
    }

    void Release(bool rasp)
    {
        m_latched = 0;
        if (rasp && m_hero != null && BelMoraFx.LampreyRasp != null) FxFactory.SpawnOwned(BelMoraFx.LampreyRasp, (Vector2)m_hero.transform.position, Own);
        if (Body != null && Alive) Body.Stun(0f, true);
        if (!rasp && Alive) Shift(-ToHero() * 10f);             // the shake throws it off
    }
}
