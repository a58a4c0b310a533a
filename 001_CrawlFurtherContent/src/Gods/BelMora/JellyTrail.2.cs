using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora;

/// <summary>Psy-jellyfish: a glow trail laid behind as it glides, drawn in four stretches, and touching the trail stings; the jet swings it in an arc around the hero.</summary>
public class JellyTrail : BelBehaviour
{
    public const float Trail = 40f, Gap = 0.6f, Touch = 5f, Jet = 30f, JetTime = 0.12f;
    public const float Height = 4f;       // jellies swim in the brine, not its floor
    readonly List<Vector2> m_path = new List<Vector2>();
    readonly BelLine[] m_segs = new[] { new BelLine(), new BelLine(), new BelLine(), new BelLine() };
    float m_gap;
    int m_turn = 1;                       // which way the next turned glide comes round

    protected override void OnEnable()
    {
        base.OnEnable();
        m_path.Clear();
        m_gap = 0;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        foreach (BelLine s in m_segs) s.Clear();
    }

    void Update()
    {
        if (!Alive) { foreach (BelLine s in m_segs) s.Clear(); return; }
        if (m_gap > 0) m_gap -= Time.deltaTime;
        Vector2 me = Me + new Vector2(0, Height);
        if (m_path.Count == 0 || (m_path[m_path.Count - 1] - me).sqrMagnitude > 9f) m_path.Add(me);
        // Keep the last Trail of length, and lay it out in four stretches.
        float len = 0;
        int from = m_path.Count - 1;
        for (int i = m_path.Count - 1; i > 0; i--)
        {
            len += (m_path[i] - m_path[i - 1]).magnitude;
            from = i - 1;
            if (len >= Trail) break;
        }
        if (from > 0) m_path.RemoveRange(0, from);
        Draw();
        Sting();
    }

    void Draw()
    {
        int n = m_segs.Length;
        for (int i = 0; i < n; i++)
        {
            int a = Mathf.FloorToInt((m_path.Count - 1) * (1f - (i + 1f) / n));
            int b = Mathf.FloorToInt((m_path.Count - 1) * (1f - (float)i / n));
            if (m_path.Count < 2 || a == b) m_segs[i].Clear();
            else m_segs[i].Lay(BelMoraFx.TrailSeg, m_path[a], m_path[b], 10f, pulse: true);
        }
    }

    void Sting()
    {
        GameObject hero = ModUtil.Hero();
        if (m_gap > 0 || hero == null || m_path.Count < 2 || BelMoraFx.TrailSting == null) return;
        Vector2 h = (Vector2)hero.transform.position + new Vector2(0, Height);
        for (int i = 1; i < m_path.Count - 1; i++)
        {
            Vector2 a = m_path[i - 1], d = m_path[i] - a;
            float t = Mathf.Clamp01(Vector2.Dot(h - a, d) / Mathf.Max(0.01f, d.sqrMagnitude));
            if ((a + d * t - h).sqrMagnitude > Touch * Touch) continue;
            m_gap = Gap;
            FxFactory.SpawnOwned(BelMoraFx.TrailSting, (Vector2)hero.transform.position, Own);
            return;
        }
    }

    /// <summary>Jet: a quick arc around the hero, bowed one way or, now and then, the other.</summary>
    public void BelJet()
    {
        if (!Alive || !gameObject.activeInHierarchy) return;
        StartCoroutine(JetRun());
    }

    System.Collections.IEnumerator JetRun()
    {
        Vector2 hero = HeroPos;
        Vector2 rel = Me - hero;
        if (rel.sqrMagnitude < 1f) rel = -Face;
        float rad = Mathf.Clamp(rel.magnitude, 16f, 70f);   // never over the hero, never further than the glide reaches
        float a0 = Mathf.Atan2(rel.y, rel.x);
        float da = Jet / rad * m_turn;              // the sweep of an arc Jet long, whichever way round it goes
        float t = 0;
        while (t < JetTime && Alive)
        {
            t += Time.deltaTime;
            float a = a0 + da * Mathf.Clamp01(t / JetTime);
            Vector2 want = hero + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * rad;
            ModUtil.Teleport(gameObject, ModUtil.SafePoint(Me, want, 3f));   // never into a wall
            yield return null;
        }
        if (Random.value < 0.3f) m_turn = -m_turn;
        if (Alive && BelMoraFx.JetRing != null) FxFactory.SpawnOwned(BelMoraFx.JetRing, Feet, Own);
    }
}
