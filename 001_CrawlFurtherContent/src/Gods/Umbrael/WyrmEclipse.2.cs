using System.Collections;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
  // The Eclipse: 3s of haste (SpeedScale) in the disc stance, with NextBasic(1) for the duration. A black corona
  // rides the wyrm and pulses a hit zone every 0.5s (CoronaHit); a burst at the end.
  public class WyrmEclipse: UmbraelBehaviour
  {
    public const float Length = 3f;
    public const float Pulse = 0.5f;
    public const float Haste = 1.3f;

    public static exSpriteAnimClip DiscClip;
    public static exSpriteAnimClip BurstClip;

    private GameObject m_corona;

    protected override void OnDisable() { base.OnDisable(); DropCorona(); }

    private void DropCorona()
    {
      if (m_corona != null) ModAttach.Drop(m_corona, gameObject);
      m_corona = null;
    }

    public void ModUmbEclipse() { StopCoroutine("Eclipse"); DropCorona(); StartCoroutine("Eclipse"); }

    private IEnumerator Eclipse()
    {
      SetStance(DiscClip, DiscClip);
      SpeedScale(Haste);
      NextBasic(1);
      if (UmbraelFx.Corona != null)
        m_corona = ModAttach.Spawn(UmbraelFx.Corona, gameObject, Vector2.zero, 0.05f, true);
      for (float t = 0f; t < Length; t += Pulse)
      {
        if (UmbraelFx.CoronaHit != null && Alive) FxFactory.SpawnOwned(UmbraelFx.CoronaHit, Me, Own, 0f);
        yield return new WaitForSeconds(Pulse);
        if (!Alive) { DropCorona(); yield break; }
      }
      DropCorona();
      SetStance(null, null);
      SpeedScale(1f);
      NextBasic(0);
      Hold(BurstClip, 0.5f);
      if (UmbraelFx.EclipseBurst != null) FxFactory.SpawnOwned(UmbraelFx.EclipseBurst, Me, Own, 0f);
    }
  }
}
