using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Vhorrul;
/// The lantern man.
///
/// Its gaze takes the hero's light when she stands in the cone in front of it.
/// While the hero carries that status, the lantern is full: it changes stance and
/// its blast and orb hit harder.
public class WraithLantern : VhorrulBehaviour
{
    public const float Reach = 50;
    public const float HalfAngle = 35;
    public const float OrbBonus = 0.3f;
    public static exSpriteAnimClip IdleFull, RunFull;

    bool m_full;
    float m_t;

    protected override void OnEnable() { base.OnEnable(); m_full = false; }

    static PlayerStatusManager HeroStatus()
    {
        var h = CrawlFurther.Util.ModUtil.Hero();
        var p = h != null ? h.GetComponent<Player>() : null;
        return p != null ? p.GetStatusManager() : null;
    }

    /// The Soulless Gaze — a cone about the direction it is facing. The hero in it
    /// gets the Soulless status.
    public void VhTakeLight()
    {
        var h = CrawlFurther.Util.ModUtil.Hero();
        if (!Alive || h == null || VhorrulFx.Soulless == null) return;
        // The cone is shown every time it fires, whether or not it lands.
        if (VhorrulFx.SoulCone != null)
        {
            FxFactory.SpawnOwned(VhorrulFx.SoulCone, Me + new Vector2(Face.x >= 0 ? 20f : -20f, 22f),
                                 Own, AngleOf(Face));
        }

        var d = HeroPos - Me;
        if (d.magnitude > Reach || Vector2.Angle(Face, d) > HalfAngle) return;
        var p = h.GetComponent<Player>(); if (p == null) return;
        p.AddStatus(VhorrulFx.Soulless, Own, "vhsoulless");
        if (h.GetComponent<VhHeroWatch>() == null) h.AddComponent<VhHeroWatch>();
    }

    void Update()
    {
        m_t -= Time.deltaTime; if (m_t > 0) return; m_t = 0.1f;
        var s = HeroStatus();
        bool full = Alive && s != null && VhorrulFx.Soulless != null && s.GetHasStatusWithClass(VhorrulFx.Soulless.m_class);
        if (full == m_full) return;
        m_full = full;
        SetStance(full ? IdleFull : null, full ? RunFull : null);
    }

    public override void OnHitHero(DamageInfo d)
    {
        if (m_full && (From(d, VhorrulFx.LanternBlast) || From(d, VhorrulFx.LanternOrb)))
            d.m_amount += OrbBonus;
    }
}
