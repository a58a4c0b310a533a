using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.BelMora;

/// <summary>Siren of the Deep: the tidesong pulls the hero toward it, and the wells near it slide after the hero.</summary>
public class SirenTidesong : BelBehaviour
{
    public const float Reach = 90f, Slide = 30f, Length = 1.2f, Tug = 26f;
    readonly List<BelLine> m_streaks = new List<BelLine>();

    protected override void OnDisable()
    {
        base.OnDisable();
        ClearStreaks();
    }

    public void BelSong()
    {
        if (!Alive || !gameObject.activeInHierarchy) return;
        StopAllCoroutines();
        StartCoroutine(Sing());
        GameObject hero = ModUtil.Hero();
        if (hero != null && ModUtil.Clear(Me, hero.transform.position)) BelWater.Drag(this, hero, Me, Tug, Length);
    }

    IEnumerator Sing()
    {
        float t = 0;
        // Only the wells near it at the cast move.
        List<BelPool> pools = BelWater.Near(Me, Reach);
        while (t < Length && Alive)
        {
            t += Time.deltaTime;
            GameObject hero = ModUtil.Hero();
            if (hero == null) break;
            Vector2 h = hero.transform.position;
            while (m_streaks.Count < pools.Count) m_streaks.Add(new BelLine());
            for (int i = 0; i < pools.Count; i++)
            {
                BelPool p = pools[i];
                if (p.Source == null || !p.Source.gameObject.activeInHierarchy) { m_streaks[i].Clear(); continue; }
                // A well follows its source to where it is now.
                p.Pos = p.Source.transform.position;
                Vector2 d = h - p.Pos;
                if (d.sqrMagnitude < 4) { m_streaks[i].Clear(); continue; }
                Vector2 step = d.normalized * Mathf.Min(Slide * Time.deltaTime, d.magnitude);
                if (!ModUtil.Clear(p.Pos, p.Pos + step * 4)) { m_streaks[i].Clear(); continue; }     // a wall keeps its water
                p.Move(step);
                // The streak along the pull, the way the water is moving.
                m_streaks[i].Lay(BelMoraFx.Lane, p.Pos - d.normalized * 8, p.Pos + d.normalized * 8, 8f, rotate: true);
            }
            yield return null;
        }
        ClearStreaks();
    }

    void ClearStreaks()
    {
        foreach (BelLine l in m_streaks) l.Clear();
    }
}
