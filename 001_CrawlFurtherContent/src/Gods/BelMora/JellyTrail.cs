/*
 * Lays and draws Bel's stinging trail. Each frame Update adds her position, raised by Height, to a
 * point list, and trims the oldest points so the arc length stays near a target. That target jumps
 * to TrailSurge after a rush and shrinks back to Trail at Shrink per second. The path is drawn as
 * four line segments, and any part within Touch of the hero spawns a sting, limited by a cooldown.
 * Two signals start coroutines: a lash that reaches out toward the hero and back, and a short arc
 * around the hero that alternates direction at random.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Util=CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora
{
    using Monsters=CrawlFurther.Monsters;
  // The Jelly's trail, as Bel's Swallow. Bel lays a trail of brine behind her as she
  // moves; a hero who touches it is stung (TrailSting). The trail stretches for a while
  // after her curved rush (BelJet), and she can lash it out at the hero (BelLashOut).
  public class JellyTrail : BelBehaviour
  {
    public const float Trail = 40f;
    public const float Gap = 0.6f;
    public const float Touch = 5f;
    public const float Jet = 30f;        // arc length of the curved rush
    public const float JetTime = 0.12f;
    public const float Height = 4f;      // the trail runs this far above her feet

    // The lash, and how far and how long the trail stretches after a rush.
    public const float LashReach = 75f;
    public const float TrailSurge = 140f;
    public const float Surge = 2.5f;     // how long the trail stays stretched, in seconds
    public const float Shrink = 30f;
    const float LashOut = 0.08f;         // out to the hero
    const float LashBack = 0.20f;        // and back

    /// <summary>
    /// m_len is the current target arc length, m_path runs oldest to newest, m_gap is the sting
    /// cooldown and m_turn is the rush direction, +1 or -1.
    /// </summary>
    float m_surge;                // time left on the stretched trail
    float m_len = Trail;
    readonly List<Vector2> m_path = new List<Vector2>();
    float m_gap;
    int m_turn = 1;
    readonly BelLine[] m_segs = { new BelLine(), new BelLine(), new BelLine(), new BelLine() };
    readonly BelLine m_lash = new BelLine();

    /// <summary>
    /// The path is emptied, so a reused component never draws an old trail.
    /// </summary>
    protected override void OnEnable() { base.OnEnable(); m_path.Clear(); m_gap = 0f; m_surge = 0f; m_len = Trail; }

    protected override void OnDisable()
    {
      base.OnDisable();
      foreach(var s in m_segs) s.Clear();
      m_lash.Clear();
    }

    void Update()
    {
      // Dead, Bel hides every line and leaves the path as it is.
      if(!Alive) { foreach(var s in m_segs) s.Clear(); m_lash.Clear(); return; }
      if(m_gap > 0f) m_gap -= Time.deltaTime;

      // After a rush the trail stays long, then shrinks back.
      if(m_surge > 0f) { m_surge -= Time.deltaTime; m_len = TrailSurge; }
      else m_len = Mathf.Max(Trail, m_len - Shrink * Time.deltaTime);

      // Laid a little above her feet.
      Vector2 centre = Me + new Vector2(0f, Height);
      // A point is added only once she has moved more than 3 units (9 squared) from the last one.
      if(m_path.Count == 0 || (m_path[m_path.Count-1] - centre).sqrMagnitude > 9f)
        m_path.Add(centre);

      // Trim by arc length, keeping the newest m_len of it.
      float arc = 0f; int cut = m_path.Count - 1;
      // Walks back from the newest point adding segment lengths until it reaches m_len. For
      // example, with m_len 40 and 10-unit segments the loop stops four segments back, and every
      // point before that is removed.
      for(int i = m_path.Count-1; i > 0; i--) { arc += (m_path[i]-m_path[i-1]).magnitude; cut = i - 1; if(arc >= m_len) break; }
      if(cut > 0) m_path.RemoveRange(0, cut);

      Draw();
      Sting();
    }

    // Four segments, each over its own share of the path.
    void Draw()
    {
      for(int i = 0; i < m_segs.Length; i++)
      {
        // Segment i covers one quarter of the indices, counted back from the newest. With 9
        // points, segment 0 spans indices 6 to 8, and segment 3 spans 0 to 2.
        int k = Mathf.FloorToInt((m_path.Count - 1) * (1f - (i+1f) / m_segs.Length));
        int j = Mathf.FloorToInt((m_path.Count - 1) * (1f - (float)i / m_segs.Length));
        // With too few points a quarter can collapse to one index; that segment is hidden.
        if(m_path.Count < 2 || k == j) { m_segs[i].Clear(); continue; }
        m_segs[i].Lay(BelMoraFx.TrailSeg, m_path[k], m_path[j], 10f, true, 0f);
      }
    }

    void Sting()
    {
      var hero = Util.ModUtil.Hero();
      if(m_gap > 0f || hero == null || m_path.Count < 2 || BelMoraFx.TrailSting == null) return;
      // Checked at the same height above the hero's feet as the trail is laid.
      Vector2 head = (Vector2)hero.transform.position + new Vector2(0f, Height);

      for(int i = 1; i < m_path.Count - 1; i++)
      {
        Vector2 a = m_path[i-1], seg = m_path[i] - a;
        // Projects the raised hero point onto the segment and clamps to its ends. The 0.01 floor
        // avoids dividing by zero on repeated points.
        float t = Mathf.Clamp01(Vector2.Dot(head - a, seg) / Mathf.Max(0.01f, seg.sqrMagnitude));
        if((a + seg*t - head).sqrMagnitude > Touch*Touch) continue;
        // One sting per check, followed by a 0.6 s cooldown.
        m_gap = Gap;
        Monsters.FxFactory.SpawnOwned(BelMoraFx.TrailSting, hero.transform.position, Own, 0f);
        return;
      }
    }

    // The lash, fired at the hero.
    public void BelLashOut()
    {
      if(!Alive || !gameObject.activeInHierarchy || BelMoraFx.TrailSeg == null) return;
      StartCoroutine(LashRun());
    }

    // One segment, out and back. A progress of 0 is the point itself.
    IEnumerator LashRun()
    {
      Vector2 dir = ToHero();
      if(dir.sqrMagnitude < 0.01f) dir = Face;        // on top of her: along her own facing
      dir.Normalize();

      float t = 0f;
      while(t < LashOut + LashBack && Alive)
      {
        t += Time.deltaTime;
        // Progress climbs from 0 to 1 over 0.08 s, then falls back to 0 over 0.2 s.
        float p = t < LashOut ? t / LashOut : 1f - (t - LashOut) / LashBack;
        Vector2 tip = Me + new Vector2(Face.x >= 0f ? 6f : -6f, 7f);
        // The length is 12 plus 63 times the progress, so it reaches 75, LashReach, at full
        // stretch. It starts from a point 6 units to Bel's facing side and 7 up.
        m_lash.Lay(BelMoraFx.TrailSeg, tip, tip + dir * (12f + 63f * Mathf.Clamp01(p)), 7f, true, t < LashOut ? 1.5f : 3f);
        yield return null;
      }
      m_lash.Clear();
    }

    // The curved rush: Bel swings round the hero by an arc of Jet.
    public void BelJet()
    {
      if(!Alive || !gameObject.activeInHierarchy) return;
      m_surge = Surge;        // the trail stretches for the rest of this beat
      m_len = TrailSurge;
      StartCoroutine(JetRun());
    }

    // Round the hero at her current distance; sometimes the next one turns the other way.
    IEnumerator JetRun()
    {
      Vector2 at = HeroPos, off = Me - at;
      if(off.sqrMagnitude < 1f) off = -Face;
      // The radius is clamped to 16 to 70. The angle swept is Jet/rad, so a 30-unit radius turns
      // one radian and a 16-unit radius about 1.9.
      float rad = Mathf.Clamp(off.magnitude, 16f, 70f);
      float a0 = Mathf.Atan2(off.y, off.x), da = Jet / rad * m_turn;
      float t = 0f;
      while(t < JetTime && Alive)
      {
        t += Time.deltaTime;
        float a = a0 + da * Mathf.Clamp01(t / JetTime);
        Vector2 p = at + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * rad;
        // Each step is moved to a wall-safe point, so the arc can end short of where it was aimed.
        Util.ModUtil.Teleport(gameObject, Util.ModUtil.SafePoint(Me, p, 3f));
        yield return null;
      }
      // Keeps the same turn 70% of the time and flips it 30% of the time.
      if(Random.value < 0.3f) m_turn = -m_turn;
      if(Alive && BelMoraFx.JetRing != null)   // empty when the Jelly's ring cannot be found
        Monsters.FxFactory.SpawnOwned(BelMoraFx.JetRing, Feet, Own, 0f);
    }
  }
}
