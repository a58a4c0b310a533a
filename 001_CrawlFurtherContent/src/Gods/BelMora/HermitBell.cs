/*
 * Gives Bel a shell guard driven by animation signals. BelShellOn starts a 1.5 s guard, and while
 * it lasts the hero's hits deal a third and ring a peal. The peal is spaced at least 0.3 s apart.
 * Update counts down both timers and, about every 0.2 s while Bel is not full, checks for brine at
 * her feet to make her full. The next shell-on spends that fullness on a tide.
 */
using UnityEngine;
using Util=CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora
{
    using Monsters=CrawlFurther.Monsters;
  // The Hermit's bell, as Bel's Swallow. While his shell is on (BelShellOn/Off) the
  // hero's hits land for a third, and each one rings the bell.
  //
  // Stepping into brine makes Bel full; the next shell-on empties her and wells a tide
  // at her feet.
  public class HermitBell : BelBehaviour
  {
    public const float Guard = 1.5f;
    /// <summary>
    /// Damage multiplier while guarded: a hit of 30 lands as 10.
    /// </summary>
    public const float Taken = 1f / 3f;
    public const float PealGap = 0.3f;

    public static exSpriteAnimClip FullIdle, FullRun;

    /// <summary>
    /// m_guard counts down the guard, m_gap the peal spacing, and m_scan the brine check.
    /// </summary>
    float m_guard, m_gap;
    float m_scan;
    bool m_full;

    protected override void OnEnable()
    {
      base.OnEnable();
      m_guard = 0f; m_gap = 0f; m_full = false;
    }

    public void BelShellOn()
    {
      // Resets the guard to the full 1.5 s even if one is already running.
      m_guard = Guard;
      Ring();
      // Full from the brine: the shell spends it on a tide at her feet.
      if(m_full) { SetFull(false); BelTide.Well(Feet, Own); }
    }

    public void BelShellOff() => m_guard = 0f;

    public override float HeroHitScale(DamageInfo d) => m_guard > 0f ? Taken : 1f;

    public override void OnHeroHit(DamageInfo d) { if(m_guard > 0f) Ring(); }

    void Ring()
    {
      // Rings are dropped rather than queued while the gap timer is running.
      if(BelMoraFx.Peal == null || m_gap > 0f) return;
      m_gap = PealGap;
      Monsters.FxFactory.SpawnOwned(BelMoraFx.Peal, Feet, Own, 0f);
    }

    void SetFull(bool full)
    {
      m_full = full;
      SetStance(full ? FullIdle : null, full ? FullRun : null);
    }

    void Update()
    {
      if(m_gap > 0f) m_gap -= Time.deltaTime;
      if(m_guard > 0f) m_guard -= Time.deltaTime;
      // The timers keep running while full, but the brine scan stops until the next shell-on
      // empties her.
      if(!Alive || m_full) return;
      m_scan -= Time.deltaTime;
      if(m_scan > 0f) return;
      m_scan = 0.2f;
      if(BelWater.InBrine(Feet)) SetFull(true);
    }
  }
}
