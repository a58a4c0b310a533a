/*
 * Bel's Kraken arms. The erupt signal spawns one arm at the hero's position and collects up to
 * three spots at nearby brine pools. After a short beat it raises arms at those spots one by one.
 * KrakenArms keeps a list of live arms and, in Update, drops any that have sunk or gone. When
 * enough are up it switches to an open stance that also raises the damage the hero deals. Each arm
 * runs its own timer: a rise, then swaying with cooldown-limited swats on a hero in reach, then a
 * sink at two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Util=CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora
{
    using Monsters=CrawlFurther.Monsters;
  // The Kraken, in two parts.
  //
  // Its arms, as Bel's Swallow (KrakenArms). On the erupt signal an arm rises under
  // the hero, and shortly after one at each brine pool near her, up to three. With
  // three arms up at once Bel opens, and the hero's hits land harder.
  //
  // The arm itself (KrakenArmFx): it rises, sways, swats a hero in reach now and then,
  // and sinks.
  public class KrakenArms : BelBehaviour
  {
    public const float PoolRange = 110f;  // how far from the hero a pool still counts
    public const float Beat = 0.18f;      // before the pool arms rise
    public const float OpenTaken = 1.35f;
    public const int MaxPools = 3;
    /// <summary>
    /// Serves as both the cap on pool spots and the arm count that opens her.
    /// </summary>
    public const int Open = 3;   // arms up at once, before she may open

    // Her looks while she is open.
    public static exSpriteAnimClip OpenIdle, OpenRun;

    /// <summary>
    /// m_arms lists only arms that spawned with a KrakenArmFx; Update prunes it.
    /// </summary>
    bool m_open;
    readonly List<KrakenArmFx> m_arms = new List<KrakenArmFx>();

    protected override void OnEnable() { base.OnEnable(); m_arms.Clear(); m_open = false; }

    // One arm under the hero, then one at each pool near her.
    public void BelKrakenErupt()
    {
      if(!Alive || BelMoraFx.Tentacle == null || !gameObject.activeInHierarchy) return;
      var here = HeroPos;
      // This arm counts toward Open too, so it and two pool arms together open her.
      Rise(here);                                                    // the hero's own spot first
      var spots = new List<Vector2>();
      foreach(var p in BelWater.Near(here, PoolRange))
      {
        if(spots.Count >= Open) break;
        var away = here - p.Pos;
        // Inside a pool, the arm rises at its centre. Otherwise it rises 70% of the way out along
        // each radius toward the hero, for example at 14 right of a centre whose Rx is 20 with the
        // hero due right.
        var at = p.Contains(here) ? p.Pos : p.Pos + Vector2.Scale(away.normalized, new Vector2(p.Rx*0.7f, p.Ry*0.7f));
        // Not one right on top of the arm already under her.
        if((at - here).sqrMagnitude < 196f) continue;
        spots.Add(at);
      }
      if(spots.Count > 0) StartCoroutine(RiseLater(spots));
    }

    // After the beat, one at a time.
    IEnumerator RiseLater(List<Vector2> spots)
    {
      // The pool arms rise 0.18 s after the first, then 0.08 s apart, and stop if Bel dies.
      yield return new WaitForSeconds(Beat);
      foreach(var at in spots)
      {
        if(!Alive) break;
        Rise(at);
        yield return new WaitForSeconds(0.08f);   // still beats apart
      }
    }

    void Rise(Vector2 at)
    {
      var fx = Monsters.FxFactory.SpawnOwned(BelMoraFx.Tentacle, at, Own, 0f);
      var a = fx != null ? fx.GetComponent<KrakenArmFx>() : null;
      if(a != null) m_arms.Add(a);
    }

    public override float HeroHitScale(DamageInfo d) => m_open ? OpenTaken : 1f;

    void Update()
    {
      if(!Alive) return;
      // Sunk arms and destroyed ones are pruned before counting.
      m_arms.RemoveAll(a => a == null || !a.Up);
      bool open = m_arms.Count >= Open;
      // The stance is only set when the open state changes, not every frame.
      if(open == m_open) return;
      m_open = open;
      // Her looks follow: open while the arms are up.
      SetStance(open ? OpenIdle : null, open ? OpenRun : null);
    }
  }

  // An arm of the Kraken. It rises, sways, swats a hero who comes within reach now and
  // then, and sinks once its time is up.
  public class KrakenArmFx : MonoBehaviour
  {
    public const float Stay = 2f;
    public const float Reach = 14f;   // how close the hero must be to be swatted
    public const float Every = 0.7f;
    public const float RiseTime = 0.4f;   // AnimTentacleRise: up, then it sways

    public static exSpriteAnimClip SwayClip, SwatClip, SinkClip;

    /// <summary>
    /// m_age is time since enable and m_swat is the swat cooldown.
    /// </summary>
    float m_age, m_swat;
    bool m_sunk;
    exSpriteAnimation m_anim;

    // Risen and not yet sunk.
    public bool Up => isActiveAndEnabled && !m_sunk;

    /// <summary>
    /// Resets the timers and fetches the animation component. OnEnable resets the timers but does
    /// not fetch it, so Play does nothing until Arm has run.
    /// </summary>
    public void Arm() { m_age = 0f; m_swat = 0f; m_sunk = false; m_anim = GetComponent<exSpriteAnimation>(); }

    void OnEnable() { m_age = 0f; m_swat = 0f; m_sunk = false; }

    void Play(exSpriteAnimClip c)
    {
      if(m_anim == null || c == null) return;
      // A clip not yet on the animation is added before it is played.
      if(m_anim.GetAnimation(c.name) == null) m_anim.AddAnimation(c);
      m_anim.Play(c.name);
    }

    void Update()
    {
      // The age keeps growing after the sink, but nothing else runs then.
      float was = m_age; m_age += Time.deltaTime;
      if(m_sunk) return;
      // Up: swaying. Down: the sink, and then it is off.
      if(was < RiseTime && m_age >= RiseTime) Play(SwayClip);
      if(m_age >= Stay) { m_sunk = true; Play(SinkClip); return; }
      if(m_age < RiseTime) return;
      m_swat -= Time.deltaTime;
      var hero = Util.ModUtil.Hero();
      // The swat cooldown only counts down after the rise, and a swat needs the hero within 14
      // units.
      if(m_swat > 0f || hero == null || BelMoraFx.KrakenSwat == null) return;
      if(((Vector2)hero.transform.position - (Vector2)transform.position).sqrMagnitude > Reach*Reach) return;
      m_swat = Every;
      Play(SwatClip);
      Monsters.FxFactory.SpawnOwned(BelMoraFx.KrakenSwat, hero.transform.position, Monsters.FxFactory.SourceOf(gameObject), 0f);
      // If the arm has sunk in the meantime, the sway is not played.
      StartCoroutine(BackToSway());   // back to swaying, not frozen; re-plays the clip
    }

    System.Collections.IEnumerator BackToSway()
    {
      yield return new WaitForSeconds(0.27f);   // one SwatClip's length
      if(!m_sunk) Play(SwayClip);
    }
  }
}
