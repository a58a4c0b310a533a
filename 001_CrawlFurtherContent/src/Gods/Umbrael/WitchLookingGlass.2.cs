using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
  // Looking Glass: a standing pane is raised between the witch and the hero; hero shots crossing it turn back.
  public class WitchLookingGlass: UmbraelBehaviour
  {
    public const float Reach = 28f;

    public void ModUmbStandingMirror()
    {
      if (UmbraelFx.Pane == null) return;
      Vector2 there = HeroPos - Me;
      float dist = Mathf.Min(Reach, there.magnitude * 0.5f);
      Vector2 at = ModUtil.SafePoint(Me, Me + (there.sqrMagnitude > 1f ? there.normalized : Face) * dist, 4f);
      FxFactory.SpawnOwned(UmbraelFx.Pane, at, Own, 0f);
    }
  }

  // Bolts bouncing off a pane once (bounced lists the panes already passed).
  public class WitchBoltFx: Registered<WitchBoltFx>
  {
    public readonly List<MirrorPaneFx> bounced = new List<MirrorPaneFx>();
    protected override void OnEnable() { base.OnEnable(); bounced.Clear(); }
  }

  // The pane: a registered glass line. Bolts and hero shots crossing it turn at it; flashes are throttled.
  public class MirrorPaneFx: Registered<MirrorPaneFx>
  {
    public const float HalfWidth = 8f;
    public const float GlassTop = 18f;

    private float m_flashUntil;

    // Each shot turns once per pane.
    public void Arm() { m_turned.Clear(); m_flashUntil = 0f; }
    protected override void OnEnable() { base.OnEnable(); Arm(); }

    private bool OnGlass(Vector2 p)
    {
      Vector2 off = p - Pos;
      return Mathf.Abs(off.x) <= HalfWidth && off.y >= -3f && off.y <= GlassTop;
    }

    private void Flash()
    {
      if (UmbraelFx.PaneFlash == null || Time.time < m_flashUntil) return;
      SystemPool.Spawn(UmbraelFx.PaneFlash, Pos);
      m_flashUntil = Time.time + 0.2f;
    }

    private void Update()
    {
      GameObject hero = ModUtil.Hero();
      if (hero == null) return;
      Vector2 eye = (Vector2) hero.transform.position + new Vector2(0f, 8f);
      // Bolts crossing the glass are sent at the hero.
      for (int i = 0; i < WitchBoltFx.All.Count; i++)
      {
        WitchBoltFx bolt = WitchBoltFx.All[i];
        if (bolt == null || bolt.bounced.Contains(this) || !OnGlass(bolt.Pos)) continue;
        bolt.bounced.Add(this);
        HeroShots.Turn(bolt.GetComponent<ParticleMotion>(), eye - bolt.Pos);
        Flash();
      }

      // Ordinary hero arrows loosed at the pane itself.
      Vector2 c = Pos + new Vector2(0f, GlassTop * 0.5f);
      m_turned.RemoveWhere(m => m == null || !m.gameObject.activeInHierarchy);
      HeroShots.Near(c, GlassTop, m_near);
      for (int i = 0; i < m_near.Count; i++)
      {
        ParticleMotion m = m_near[i];
        if (m_turned.Contains(m) || !OnGlass(m.transform.position)) continue;
        m_turned.Add(m);
        HeroShots.Turn(m, -m.GetVelocity());
        Flash();
      }
    }

    private readonly List<ParticleMotion> m_near = new List<ParticleMotion>();
    private readonly HashSet<ParticleMotion> m_turned = new HashSet<ParticleMotion>();
  }
}
