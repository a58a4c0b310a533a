using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
  // Widow's Brittle: Web Snare and the widow's fang hits glaze the hero (see Brittle).
  public class WidowBrittle: UmbraelBehaviour
  {
    // Web Snare: drops the glazing web on the hero.
    public void ModUmbGlazeWeb()
    {
      GameObject hero = ModUtil.Hero();
      if (hero != null && UmbraelFx.GlazeWeb != null)
        FxFactory.SpawnOwned(UmbraelFx.GlazeWeb, (Vector2) hero.transform.position, Own, 0f);
    }

    public override void OnHitHero(DamageInfo d)
    { if (From(d, UmbraelFx.WidowFang) || From(d, UmbraelFx.GlazeWeb)) Brittle.Glaze(ModUtil.Hero()); }
  }

  // The Brittle mark itself: Glaze arms it for a few seconds; the next Strike on the marked hero adds Crack
  // to the damage and clears it.
  public static class Brittle
  {
    public const float Seconds = 3f;
    public const float Crack = 0.6f;

    private static float s_until;
    private static GameObject s_on;

    public static void Glaze(GameObject hero)
    {
      if (hero == null) return;
      s_until = Time.time + Seconds;
      s_on = hero;
      ModInd.Set(hero, UmbraelFx.GlazeInd, true, Seconds);
    }

    public static void Strike(GameObject hero, DamageInfo d)
    {
      if (hero != s_on || Time.time > s_until) return;
      s_until = 0f;
      d.m_amount += Crack;
      ModInd.Set(hero, UmbraelFx.GlazeInd, false, 0f);
      if (UmbraelFx.GlazeCrack != null) SystemPool.Spawn(UmbraelFx.GlazeCrack, hero.transform.position);
    }
  }
}
