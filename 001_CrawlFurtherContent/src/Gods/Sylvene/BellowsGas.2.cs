using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
  // Bellows' Gust: Bladder Toss - the bodyless gas bubble (SylveneFx.Bladder) leaves the mouth and hops toward
  // the hero with a poison puff a hop, then pops. Gas Lane: up to five gas tiles laid ahead, stopping at a wall.
  public class BellowsGas: SylveneBehaviour
  {
    public const int LaneTiles = 5;
    public const float TileStep = 12f;      // spacing between lane tiles

    private static readonly Vector2 Mouth = new Vector2(14f, 0f);

    public void ModSylLob()
    {
      if (!Alive || SylveneFx.Bladder == null) return;
      Vector2 from = ModUtil.SafePoint(Me, Me + new Vector2(Mouth.x * Side, Mouth.y), 3f);
      GameObject go = SystemPool.Spawn(SylveneFx.Bladder, from);
      BladderFx bubble = go != null ? go.GetComponent<BladderFx>() : null;
      if (bubble != null) bubble.Throw(HeroPos, Own);
    }

    public void ModSylLane()
    {
      if (!Alive || SylveneFx.GasTile == null) return;
      Vector2 dir = Face;
      for (int i = 0; i < LaneTiles; i++)
      {
        Vector2 at = Me + dir * (10f + TileStep * i);
        if (!ModUtil.Clear(Me, at)) break;
        FxFactory.SpawnOwned(SylveneFx.GasTile, at, Own, 0f);
      }
    }
  }
}
