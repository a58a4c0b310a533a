/*
 * Builds bait steps while Bel is not attacking. Update counts quiet time, adds a step each full
 * second up to three and swaps her stance to that step's clips. Any attack resets the quiet timer,
 * and an attack spawned from a template also clears the steps. At the lure cast, the tug's reach
 * is worked out from the current steps before they are spent. The hero is then dragged toward Bel
 * if she is in range with a clear line.
 */
using UnityEngine;
using Util=CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora
{
    using Monsters=CrawlFurther.Monsters;
  // The Lure's baits, as Bel's Swallow. While Bel holds off attacking, her bait grows
  // brighter, a step a second up to three, and each step lengthens the tug she gives
  // on her next lure cast (BelLureTug). Any attack she spawns spends the steps.
  public class LureBait : BelBehaviour
  {
    public const float BaseReach = 40f;   // tug reach with no steps
    public const float PerStep = 15f;     // reach added per step
    public const float Tug = 24f;         // how far the hero is dragged
    public const float StepTime = 1f;     // quiet time per step
    public const int MaxSteps = 3;

    // Her looks at each step.
    public static exSpriteAnimClip[] LitIdle, LitRun;

    /// <summary>
    /// m_steps runs from 0 to MaxSteps, and indexes LitIdle and LitRun as steps minus one.
    /// </summary>
    int m_steps;
    float m_quiet;   // since she last acted

    protected override void OnEnable()  { base.OnEnable();  m_steps = 0; m_quiet = 0f; }

    void Update()
    {
      if(!Alive) return;
      // Attacking resets the wait.
      if(InAttack)
      {
        // Only the quiet time resets here; steps already built are kept through the attack.
        m_quiet = 0f;
        return;
      }
      m_quiet += Time.deltaTime;
      // The timer restarts after each step, so three steps take three quiet seconds.
      if(m_steps < MaxSteps && m_quiet >= StepTime) { m_quiet = 0f; SetSteps(m_steps + 1); }
    }

    void SetSteps(int n)
    {
      m_steps = n;
      // Without clip arrays, or at zero steps, the default stance is used.
      bool lit = n > 0 && LitIdle != null && LitRun != null;
      SetStance(lit ? LitIdle[n-1] : null, lit ? LitRun[n-1] : null);
    }

    // The signal, sent at the lure cast.
    public void BelLureTug()
    {
      var hero = Util.ModUtil.Hero();
      // Read before the reset: three steps give 40 + 45 = 85 units.
      float reach = BaseReach + PerStep * m_steps;
      // The steps are spent even when the tug then misses or the hero is absent.
      SetSteps(0);   // the steps are spent on this tug
      m_quiet = 0f;
      if(hero == null || !Alive) return;
      var h = (Vector2)hero.transform.position;
      // Out of reach or with the line blocked, there is no drag.
      if((h - Me).sqrMagnitude > reach*reach || !Util.ModUtil.Clear(Me, h)) return;
      // Drag the hero to just ahead of her.
      BelWater.Drag(this, hero, Me + Face*10f, Tug, 0.2f);
    }

    // Any attack she spawns spends the steps.
    public override void OnAttackSpawned(GameObject fx, GameObject template)
    {
      m_quiet = 0f;
      // A spawn without a template resets the quiet time but keeps the steps.
      if(template != null) SetSteps(0);
    }
  }
}
