/*
 * Runs Bel's swallow. A signal at the lunge tests whether the hero is inside a short box in front
 * of Bel. If the hero is not caught, Bel holds a gag pose. If she is caught, a coroutine hides
 * her, stuns her and holds her at Bel's mouth while two chews fire. After that she is spat forward
 * with a splash and brine. Being full is tracked in one countdown field: it sets Bel's stance,
 * slows her and raises the damage the hero deals, until Update runs it out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Util=CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora
{
    using Monsters=CrawlFurther.Monsters;
  // The Gulper's swallow, as Bel's Swallow. When the gulp connects:
  //
  //   gulp  The hero is hidden and held at Bel's mouth, stunned, while Bel chews.
  //         Bel goes full: she takes the hero's hits harder and runs slower until it
  //         wears off.
  //   out   When the gulp ends, Bel spits the hero out ahead of her and leaves a
  //         splash and brine where she landed.
  public class GulperSwallow : BelBehaviour
  {
    public const float Gulp = 30f;
    public const float Inside = 0.8f;             // how long the hero is held
    public const float Spit = 50f;
    public const float After = 2f;
    public const float Weak = 1.5f;
    public const float Slow = 0.5f;

    public const float Gag = 1f;          // the hold after a missed gulp

    public static exSpriteAnimClip FullIdle, FullRun;
    public static exSpriteAnimClip GagClip;

    public const float MouthLen = 30f;    // a short reach: it has to be close
    public const float MouthW = 12f;      // across the snap

    /// <summary>
    /// Seconds left of being full; any value above zero means Bel is full.
    /// </summary>
    float m_full;
    GameObject m_held;
    /// <summary>
    /// Only the renderers this class switched off, so showing the hero again never turns on one
    /// that was already off.
    /// </summary>
    readonly List<Renderer> m_hidden = new List<Renderer>();

    protected override void OnEnable()
    {
      base.OnEnable();
      // Clears state left from an earlier use of this component.
      m_full = 0f; m_held = null;
    }

    // Switched off: let go of the hero without spitting her out.
    protected override void OnDisable()
    {
      base.OnDisable();
      // If she is disabled mid-hold, the hero is made visible again where she is, with no spit.
      Release(false);
    }

    // The signal, sent at the lunge while the mouth is open.
    public void BelGulp()
    {
      if(!Alive) return;
      var face = Face;
      // Bel is moved forward by MouthLen before the hero's offset is measured, so the test below
      // uses the lunge's end point.
      Shift(face * MouthLen);
      var hero = Util.ModUtil.Hero();
      bool caught = false;
      if(hero != null && m_held == null)   // one meal at a time
      {
        // along is the hero's distance along Bel's facing, and across is her distance off that
        // line. For example, with facing (1,0) and the hero 20 right and 5 up, along is 20 and
        // across is 5, so she is caught.
        var d = (Vector2)hero.transform.position - Me;
        float along = Vector2.Dot(d, face);
        float across = Mathf.Abs(d.x * face.y - d.y * face.x);
        // Not behind her, not off to a side, and crowd control is allowed on her.
        caught = along > -4f && along < MouthLen && across < MouthW && Monsters.ModStatus.AllowCrowdControl(hero);
      }
      // A miss, a hero already held, or a hero immune to crowd control all end in the gag hold.
      if(!caught) { Hold(GagClip, Gag); return; }
      StartCoroutine(Digest(hero));
    }

    // Hidden, held at the mouth and chewed, then spat out.
    IEnumerator Digest(GameObject hero)
    {
      m_held = hero;
      // Full for the hold plus the after time: 0.8 + 2 = 2.8 seconds, so the slow outlasts the
      // spit.
      SetFull(Inside + After);
      Hide(hero, true);
      if(hero.GetComponent<Player>() is Player p) p.Stun(Inside, true);   // locked in, not on a queue
      var src = Own;
      float t = 0f; int chews = 0;
      // The hold ends early if Bel dies or the hero is destroyed or deactivated. Release still
      // runs in every case.
      while(t < Inside && Alive && hero != null && hero.activeInHierarchy)
      {
        t += Time.deltaTime;
        Util.ModUtil.Teleport(hero, Mouth());        // held at her jaws, clear of walls
        // The first chew comes at 0.25 s and the second at 0.6 s. The counter caps chews at two,
        // even over a long frame.
        if(chews < 2 && t >= (chews == 0 ? 0.25f : 0.6f) && BelMoraFx.GulperChew != null)
        {
          chews++;
          Monsters.FxFactory.SpawnOwned(BelMoraFx.GulperChew, (Vector2)hero.transform.position, src, 0f);
        }
        yield return null;
      }
      Release(true);
    }

    // Just ahead of her, clear of walls.
    Vector2 Mouth() => Util.ModUtil.SafePoint(Me, Me + Face * MouthW, 2f);

    // Let the hero go; on a spit, throw her out ahead and leave a splash and brine
    // where she lands.
    void Release(bool spit)
    {
      // m_held is cleared first, so a second Release, for example from OnDisable after the
      // coroutine, does nothing.
      var hero = m_held; m_held = null;
      if(hero == null) return;
      Hide(hero, false);
      if(!spit || !hero.activeInHierarchy) return;
      // Thrown Spit (50) units ahead, pulled back short of walls by SafePoint.
      var to = Util.ModUtil.SafePoint(Me, Me + Face * Spit, 6f);
      Util.ModUtil.Teleport(hero, to);
      if(BelMoraFx.Splash != null) SystemPool.Spawn(BelMoraFx.Splash, (Vector3)to);
      if(BelMoraFx.Brine != null)
        Monsters.FxFactory.SpawnOwned(BelMoraFx.Brine, to, Own, 0f);
    }

    // The whole body, not one renderer; only those that were on are switched back on.
    void Hide(GameObject hero, bool hide)
    {
      if(hide)
      {
        // Clears the list left by any earlier hide before recording this one.
        m_hidden.Clear();
        foreach(var rnd in hero.GetComponentsInChildren<Renderer>())
          if(rnd.enabled) { rnd.enabled = false; m_hidden.Add(rnd); }
      }
      else
      {
        foreach(var rnd in m_hidden) if(rnd != null) rnd.enabled = true;
        m_hidden.Clear();
      }
    }

    void SetFull(float seconds)
    {
      // Calling this again while full only resets the timer. Stance and speed are set only on the
      // change from empty to full.
      bool was = m_full > 0f;
      m_full = seconds;
      if(was) return;
      SetStance(FullIdle, FullRun);
      SpeedScale(Slow);
    }

    // While full, the hero's hits land harder.
    public override float HeroHitScale(DamageInfo d) => m_full > 0f ? Weak : 1f;

    void Update()
    {
      // When the countdown crosses zero, the default stance and full speed come back once.
      if(m_full <= 0f) return;
      m_full -= Time.deltaTime;
      if(m_full > 0f) return;
      SetStance(null, null);
      SpeedScale(1f);
    }
  }
}
