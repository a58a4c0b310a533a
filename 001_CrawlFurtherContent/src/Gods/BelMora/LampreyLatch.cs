/*
 * Bel's lamprey lunge and latch. Lunge on/off signals mark the lunge, and brine at her feet at any
 * point marks it wet, which scales its hit by 1.5. A landed lunge stores the hero and starts a
 * one-second latch. Each frame Update rides Bel at the hero's side, facing her. The latch ends
 * with a rasp when the timer runs out. It ends with no rasp, and Bel pushed back, when Bel is hit,
 * the hero moves too fast or the hero is gone.
 */
using UnityEngine;
using Util=CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora
{
    using Monsters=CrawlFurther.Monsters;
  // The Lamprey's lunge, as Bel's Swallow. A lunge that is in brine at any point bites
  // harder (WetHit). A bite latches: Bel rides beside the hero for a moment, facing
  // her, and rasps when it runs out. A hit on Bel, or the hero dashing away, shakes it
  // off.
  public class LampreyLatch : BelBehaviour
  {
    public const float WetHit = 1.5f;     // the weight of a wet lunge
    public const float Length = 1f;       // how long it stays latched
    public const float Side = 7f;         // how far to her side it rides
    public const float DodgeSpeed = 150f; // a hero moving faster than this tears free

    public static exSpriteAnimClip LatchedClip;

    /// <summary>
    /// m_heroLast is the hero's position last frame, used to measure how fast she moves.
    /// </summary>
    bool m_wet, m_lunging;
    float m_latched;
    GameObject m_hero;
    Vector2 m_heroLast;

    protected override void OnEnable()
    {
      base.OnEnable();
      m_wet = false; m_lunging = false; m_latched = 0f; m_hero = null;
    }

    protected override void OnDisable() { base.OnDisable(); m_latched = 0f; }

    // "Wet", at any point of the lunge rather than just its start: it can dart into
    // the brine on the way. The on/off signals mark the lunge.
    public void BelLungeOn()  { m_lunging = true; m_wet = BelWater.InBrine(Feet); }
    public void BelLungeOff() => m_lunging = false;

    public override float HitOnHeroScale(DamageInfo d) =>
      HitFrom(d, BelMoraFx.LampreyLunge) && m_lunging && m_wet ? WetHit : 1f;

    // A landed lunge latches on, unless it already is. The dart's first bite shares the lunge's hit
    // but comes outside the lunge's on/off signals, so it does not latch.
    public override void OnHitHero(DamageInfo d)
    {
      // A latch already running is not restarted by another bite.
      if(!HitFrom(d, BelMoraFx.LampreyLunge) || !m_lunging || m_latched > 0f) return;
      m_hero = Util.ModUtil.Hero();
      if(m_hero == null) return;
      // Seeds the last position so the first frame's speed is measured from the bite.
      m_heroLast = m_hero.transform.position;
      // The pose lasts 1.1 s, just longer than the latch.
      m_latched = Length; Hold(LatchedClip, Length + 0.1f);
    }

    // A hit on Bel shakes it off.
    public override void OnHeroHit(DamageInfo d)
    {
      if(m_latched > 0f) Release(false);
    }

    void Update()
    {
      if(!Alive) return;
      // A lunge cut short (by its own latch, or a stun) never sends BelLungeOff.
      if(m_lunging && !InAttack) m_lunging = false;
      // While lunging, any frame in brine marks the lunge wet.
      if(m_lunging && !m_wet && BelWater.InBrine(Feet)) m_wet = true;   // in before it lands: as it lunges
      if(m_latched <= 0f) return;

      // Not on her any more: done before anything reads her.
      if(m_hero == null || !m_hero.activeInHierarchy) { Release(false); return; }

      // A hero who dashes away tears free.
      var hero = (Vector2)m_hero.transform.position;
      // Speed per frame: moving 4 units in one 60th of a second gives 240, over 150, so she tears
      // free. The deltaTime floor avoids dividing by zero.
      float speed = (hero - m_heroLast).magnitude / Mathf.Max(0.001f, Time.deltaTime);
      m_heroLast = hero;
      if(speed > DodgeSpeed) { Release(false); return; }

      // Ride on the side she was latched from, facing her.
      float side = Me.x <= hero.x ? -1f : 1f;
      Util.ModUtil.Teleport(gameObject, Util.ModUtil.SafePoint(hero, hero + new Vector2(side * Side, 0f), 1f));
      Monster.Face(hero);

      m_latched -= Time.deltaTime;
      if(m_latched <= 0f) Release(true);
    }

    // Done biting (it rasps) or shaken off (it is pushed back from her): it lets go.
    void Release(bool rasp)
    {
      m_latched = 0f;
      if(rasp && m_hero != null && BelMoraFx.LampreyRasp != null)
        Monsters.FxFactory.SpawnOwned(BelMoraFx.LampreyRasp, (Vector2)m_hero.transform.position, Own, 0f);
      // A zero-length stun on her own body; it happens whether she rasps or is shaken off.
      if(Body != null && Alive) Body.Stun(0f, true);
      // Shaken off, she is pushed 10 units directly away from the hero.
      if(!rasp && Alive) Shift(-ToHero() * 10f);
    }
  }
}
