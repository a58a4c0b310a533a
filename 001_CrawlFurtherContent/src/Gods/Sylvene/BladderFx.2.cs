using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
  // The bodyless lobbed bubble: hops along its throw line with a poison puff each hop, then bursts.
  // Pooled (SystemPool): it despawns itself on the burst.
  public class BladderFx: MonoBehaviour
  {
    public void Throw(Vector2 at, DamageSource src)
    {
      m_from = transform.position;
      Vector2 d = at - m_from;
      float stride = Mathf.Clamp(d.magnitude / 4f, 10f, 22f);   // 4 hops reach the target
      m_step = d.sqrMagnitude > 1f ? d.normalized * stride : Vector2.right * stride;
      m_src = src;
      m_hop = 0;
      m_t = 0f;
      m_live = true;
    }

    private void Update()
    {
      if (!m_live) return;
      m_t += Time.deltaTime;
      float f = Mathf.Clamp01(m_t / HopTime);
      Vector2 a = m_from + m_step * m_hop;
      Vector2 b = m_from + m_step * (m_hop + 1);
      if (!ModUtil.Clear(a, b)) b = a;   // a wall caught the bubble: it bursts in place
      Vector2 here = Vector2.Lerp(a, b, f);
      transform.position = new Vector3(here.x, here.y, transform.position.z);
      if (f < 1f) return;

      m_hop++;
      m_t = 0f;
      if (m_hop <= Bounces)
      {
        if (SylveneFx.GasPuff != null) FxFactory.SpawnOwned(SylveneFx.GasPuff, here, m_src, 0f);
        if (b == a)   // wall-boxed: nowhere to hop, pop where it sits
        {
          m_hop = Bounces + 1;
          Burst(here);
        }
        return;
      }
      Burst(here);
    }

    private void Burst(Vector2 p)
    {
      m_live = false;
      if (SylveneFx.BladderBurst != null) FxFactory.SpawnOwned(SylveneFx.BladderBurst, p, m_src, 0f);
      if (!SystemMain.GetDeloadInProgress()) SystemPool.Despawn(gameObject);
    }

    public const int Bounces = 3;           // hops before the pop
    private const float HopTime = 0.24f;    // duration of one hop

    private Vector2 m_from;
    private Vector2 m_step;                 // one ground hop across the throw, in px
    private DamageSource m_src;
    private int m_hop;
    private float m_t;
    private bool m_live;

    private void OnEnable() { m_live = false; }
  }
}
