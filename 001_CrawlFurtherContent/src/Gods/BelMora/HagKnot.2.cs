using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora;

/// <summary>Swamp Hag: the slime globs coat the hero and the rasp starts a knot; if the hero is still in front of the hag when the knot is tied, it tears.</summary>
public class HagKnot : BelBehaviour
{
    public const float Delay = 0.5f, Reach = 16f, Jaw = 16f;
    /// <summary>Tended at arm's length: one hand.</summary>
    public static exSpriteAnimClip KnotClip;
    bool m_tying;

    protected override void OnEnable()
    {
        base.OnEnable();
        m_tying = false;
    }

    public override void OnHitHero(DamageInfo d)
    {
        if (HitFrom(d, BelMoraFx.HagGlob)) { HeroSlime.Coat(); return; }
        if (!HitFrom(d, BelMoraFx.HagRasp) || m_tying || !gameObject.activeInHierarchy) return;
        StartCoroutine(Tie());
    }

    IEnumerator Tie()
    {
        m_tying = true;
        yield return new WaitForSeconds(0.15f);
        if (Alive) Hold(KnotClip, Delay + 0.16f);
        yield return new WaitForSeconds(Delay - 0.15f);
        m_tying = false;
        GameObject hero = ModUtil.Hero();
        if (!Alive || hero == null || BelMoraFx.HagTear == null) yield break;
        // The hero has to be within reach of the spot in front of the hag.
        Vector2 tip = Me + Face * Reach;
        if (((Vector2)hero.transform.position - tip).sqrMagnitude > Jaw * Jaw) yield break;
        FxFactory.SpawnOwned(BelMoraFx.HagTear, (Vector2)hero.transform.position, Own);
    }
}
