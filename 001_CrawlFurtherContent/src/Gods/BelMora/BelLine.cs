/*
 * Keeps a chain of pooled objects along a segment. Lay spawns or despawns links from the end of
 * m_links until it holds the wanted count, then places and turns each one. Clear hands every link
 * back through Drop.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    // A line of pooled pieces laid between two points, re-laid on every call: evenly spaced (at most 40),
    // optionally turned along the line, and optionally sagging below it.
    public class BelLine
    {
        private readonly List<GameObject> m_links = new List<GameObject>();

        public void Lay(GameObject template, Vector2 a, Vector2 b, float spacing, bool rotate = false, float sag = 0f)
        {
            if (template == null) { Clear(); return; }
            Vector2 d = b - a;
            // Spacing under 1 counts as 1. For example, a 100-long line with spacing 12 gives
            // floor(8.33) = 8 links.
            int count = Mathf.Clamp(Mathf.FloorToInt(d.magnitude / Mathf.Max(1f, spacing)), 0, 40);
            while (m_links.Count < count)
            {
                GameObject g = SystemPool.Spawn(template, a);
                // If the pool gives nothing, growth stops with fewer links than count.
                if (g == null) break;
                m_links.Add(g);
            }
            while (m_links.Count > count)
            {
                Drop(m_links[m_links.Count - 1]);
                m_links.RemoveAt(m_links.Count - 1);
            }
            Quaternion r = rotate ? Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg) : Quaternion.identity;
            for (int i = 0; i < m_links.Count; i++)
            {
                GameObject g = m_links[i];
                if (g == null) continue;
                // With count 4, k is 0.125, 0.375, 0.625 and 0.875, so each link sits mid-segment
                // and none sits on an end.
                float k = (i + 0.5f) / count;
                // 4k(1-k) is 1 at k = 0.5, so the middle drops by the full sag.
                Vector2 p = a + d * k + new Vector2(0f, -sag * 4f * k * (1f - k));   // hangs below its two ends
                g.transform.position = new Vector3(p.x, p.y, g.transform.position.z);
                g.transform.rotation = r;
            }
        }

        public void Clear()
        {
            foreach (GameObject g in m_links) Drop(g);
            m_links.Clear();
        }

        private static void Drop(GameObject g)
        {
            // Skips inactive objects, and does nothing while a deload is in progress.
            if (g != null && g.activeInHierarchy && !SystemMain.GetDeloadInProgress()) SystemPool.Despawn(g);
        }
    }
}
