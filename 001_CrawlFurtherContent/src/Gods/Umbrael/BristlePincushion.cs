using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Umbrael;

/// The Bristling: each hero shot that hits it leaves a quill stuck in it (max 3),
/// shown by an indicator. Its next quill attack throws the stuck quills at the hero.
public class BristlePincushion : UmbraelBehaviour
{
    public const int Max = 3;
    int m_stuck;

    protected override void OnEnable() { base.OnEnable(); Set(0); }
    protected override void OnDisable() { base.OnDisable(); Set(0); }

    void Set(int n)
    {
        m_stuck = n;
        ModInd.Count(gameObject, UmbraelFx.StuckInd, Alive ? n : 0);
    }

    public override void OnHeroHit(DamageInfo d)
    {
        if (m_stuck < Max && IsShot(d)) Set(m_stuck + 1);
    }

    float m_lobAt = -99;
    public override void OnAttackSpawned(GameObject fx, GameObject template)
    {
        if (template != UmbraelFx.Quill || m_stuck == 0 || Time.time - m_lobAt < 0.3f) return;
        m_lobAt = Time.time;
        float dir = AngleTo(Me, HeroPos);
        for (int i = 0; i < m_stuck; i++)                // aim at the hero, fanned out
            FxFactory.SpawnOwned(UmbraelFx.Quill, fx.transform.position, Own,
                                 dir + (i == 0 ? 11 : i == 1 ? -11 : 33));
        Set(0);                                          // quills spent
    }
}
