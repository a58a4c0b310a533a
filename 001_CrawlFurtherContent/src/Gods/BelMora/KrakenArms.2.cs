using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora;

/// <summary>Kraken: an arm rises at the hero and more from the brine nearby; with three up at once the maw opens and it takes harder hits.</summary>
public class KrakenArms : BelBehaviour
{
    public const float PoolRange = 110f, Beat = 0.18f, OpenTaken = 1.35f;
    /// <summary>Up at once before the maw opens.</summary>
    public const int MaxPools = 3, Open = 3;
    /// <summary>The maw open: mouth open, idle and run until the arms go.</summary>
    public static exSpriteAnimClip OpenIdle;
    public static exSpriteAnimClip OpenRun;
    readonly List<KrakenArmFx> m_arms = new List<KrakenArmFx>();
    bool m_open;

    protected override void OnEnable()
    {
        base.OnEnable();
        m_arms.Clear();
        m_open = false;
    }

    public void BelKrakenErupt()
    {
        if (!Alive || BelMoraFx.Tentacle == null || !gameObject.activeInHierarchy) return;
        Vector2 hero = HeroPos;
        Rise(hero);
        List<Vector2> more = new List<Vector2>();
        foreach (BelPool p in BelWater.Near(hero, PoolRange))
        {
            if (more.Count >= MaxPools) break;
            Vector2 rel = hero - p.Pos;
            Vector2 spot = p.Contains(hero) ? p.Pos : p.Pos + Vector2.Scale(rel.normalized, new Vector2(p.Rx * 0.7f, p.Ry * 0.7f));
            if ((spot - hero).sqrMagnitude < KrakenArmFx.Reach * KrakenArmFx.Reach) continue;                // the first arm already reaches there
            more.Add(spot);
        }
        if (more.Count > 0) StartCoroutine(RiseLater(more));
    }

    IEnumerator RiseLater(List<Vector2> spots)
    {
        yield return new WaitForSeconds(Beat);
        foreach (Vector2 at in spots)
        {
            if (!Alive) break;
            Rise(at);
            yield return new WaitForSeconds(0.08f);                  // the arms break water in turn, not all at once
        }
    }

    void Rise(Vector2 at)
    {
        GameObject g = FxFactory.SpawnOwned(BelMoraFx.Tentacle, at, Own);
        KrakenArmFx arm = g != null ? g.GetComponent<KrakenArmFx>() : null;
        if (arm != null) m_arms.Add(arm);
    }

    /// <summary>With the maw open it takes harder hits.</summary>
    public override float HeroHitScale(DamageInfo d)
    {
        return m_open ? OpenTaken : 1f;
    }

    void Update()
    {
        if (!Alive) return;
        // Arms that have sunk drop out; enough of them up shows the open form.
        m_arms.RemoveAll(a => a == null || !a.Up);
        bool open = m_arms.Count >= Open;
        if (open == m_open) return;
        m_open = open;
        SetStance(open ? OpenIdle : null, open ? OpenRun : null);
    }
}

/// <summary>One kraken arm at one spot: breaks the water, sways, swats once in reach, sinks when its time is up.</summary>
public class KrakenArmFx : MonoBehaviour
{
    public const float Stay = 2f, Reach = 14f, Every = 0.7f, RiseTime = 0.4f;
    public static exSpriteAnimClip SwayClip;
    public static exSpriteAnimClip SwatClip;
    public static exSpriteAnimClip SinkClip;
    float m_age, m_swat;
    bool m_sunk;

    /// <summary>Broken the water and not yet sunk: the guard only counts arms that are there to be guarded against.</summary>
    public bool Up { get { return isActiveAndEnabled && !m_sunk; } }

    /// <summary>Arm it as it is summoned - every time: pool fx are reused from the pool, not fresh.</summary>
    public void Arm() { m_age = 0; m_swat = 0; m_sunk = false; m_anim = GetComponent<exSpriteAnimation>(); }

    void OnEnable() { m_age = 0; m_swat = 0; m_sunk = false; }

    void Update()
    {
        float prev = m_age;
        m_age += Time.deltaTime;
        if (m_sunk) return;
        if (prev < RiseTime && m_age >= RiseTime) PlayClip(SwayClip);                     // just broken water: sway
        if (m_age >= Stay)
        {
            m_sunk = true;
            PlayClip(SinkClip);                                                            // turned under clean
            return;
        }
        if (m_age < RiseTime) return;
        m_swat -= Time.deltaTime;
        GameObject hero = ModUtil.Hero();
        if (m_swat > 0 || hero == null || BelMoraFx.KrakenSwat == null) return;
        if (((Vector2)hero.transform.position - (Vector2)transform.position).sqrMagnitude > Reach * Reach) return;
        m_swat = Every;
        PlayClip(SwatClip);
        FxFactory.SpawnOwned(BelMoraFx.KrakenSwat, (Vector2)hero.transform.position, FxFactory.SourceOf(gameObject));
        StartCoroutine(BackToSway());
    }

    IEnumerator BackToSway()
    {
        yield return new WaitForSeconds(0.27f);
        if (!m_sunk) PlayClip(SwayClip);
    }

    exSpriteAnimation m_anim;

    void PlayClip(exSpriteAnimClip c)
    {
        if (m_anim == null || c == null) return;
        if (m_anim.GetAnimation(c.name) == null) m_anim.AddAnimation(c);
        m_anim.Play(c.name);
    }
}
