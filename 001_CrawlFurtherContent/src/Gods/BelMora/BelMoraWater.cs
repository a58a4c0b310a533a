using System;
using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    // One list of all bodies of water the Mora owns — BrineFx patches and her own tide pools, both sampled as
    // ovals around their centres.
    public struct BelPool
    {
        public Component Source;     // BrineFx patch or BelTidePool
        public Vector2 Pos;
        public float Rx, Ry;
        public bool Tide;

        public bool Contains(Vector2 p)
        {
            Vector2 d = p - Pos;
            return (d.x * d.x) / (Rx * Rx) + (d.y * d.y) / (Ry * Ry) <= 1f;
        }

        // Walk out of the pool along `dir` until back on dry land (capped; pools are small)
        public Vector2 Exit(Vector2 from, Vector2 dir)
        {
            Vector2 p = from;
            for (int i = 0; i < 80 && Contains(p); i++) p += dir;
            return p;
        }

        // Move the patch itself — the water moves with her.
        public void Move(Vector2 delta)
        {
            if (Source == null) return;
            Transform t = Source.transform;
            t.position = new Vector3(t.position.x + delta.x, t.position.y + delta.y, t.position.z);
        }
    }

    public static class BelWater
    {
        public const float SmallRx = 11.5f, SmallRy = 4f;   // her patches

        public static List<BelPool> Pools()
        {
            List<BelPool> all = new List<BelPool>();
            foreach (BrineFx f in Registered<BrineFx>.All)
                if (f != null && f.isActiveAndEnabled) all.Add(new BelPool { Source = f, Pos = f.Pos, Rx = SmallRx, Ry = SmallRy });
            foreach (BelTidePool t in Registered<BelTidePool>.All)
                if (t != null && t.Live) all.Add(new BelPool { Source = t, Pos = t.Pos, Rx = BelTidePool.Rx, Ry = BelTidePool.Ry, Tide = true });
            return all;
        }

        public static List<BelPool> Near(Vector2 p, float range)
        {
            List<BelPool> all = Pools();
            all.RemoveAll(x => (x.Pos - p).sqrMagnitude > range * range);
            all.Sort((a, b) => (a.Pos - p).sqrMagnitude.CompareTo((b.Pos - p).sqrMagnitude));
            return all;
        }

        public static bool InBrine(Vector2 p)
        {
            foreach (BelPool q in Pools())
                if (q.Contains(p)) return true;
            return false;
        }

        public static bool PoolAt(Vector2 p, out BelPool pool)
        {
            foreach (BelPool q in Pools())
                if (q.Contains(p)) { pool = q; return true; }
            pool = default(BelPool);
            return false;
        }

        public static bool Nearest(Vector2 p, float range, out BelPool pool)
        {
            List<BelPool> all = Near(p, range);
            pool = all.Count > 0 ? all[0] : default(BelPool);
            return all.Count > 0;
        }

        // Drag a body toward a point, a little at a time by teleporting, until it has moved `px`, `seconds` have
        // passed or it is within 6 of the point.
        public static void Drag(MonoBehaviour host, GameObject who, Vector2 toward, float px, float seconds)
        {
            if (host == null || who == null || !host.isActiveAndEnabled) return;
            host.StartCoroutine(DragRun(who, toward, px, seconds));
        }

        private static IEnumerator DragRun(GameObject who, Vector2 toward, float px, float seconds)
        {
            float t = 0f, moved = 0f;
            while (t < seconds && moved < px && who != null && who.activeInHierarchy)
            {
                t += Time.deltaTime;
                Vector2 at = who.transform.position;
                Vector2 d = toward - at;
                if (d.sqrMagnitude < 6f * 6f) yield break;
                float step = Mathf.Min(px * Time.deltaTime / seconds, px - moved);
                Vector2 next = Util.ModUtil.SafePoint(at, at + d.normalized * step, 3f);
                Util.ModUtil.Teleport(who, next);
                moved += step;
                yield return null;
            }
        }

        public static Player HeroPlayer()
        {
            GameObject h = Util.ModUtil.Hero();
            return h != null ? h.GetComponent<Player>() : null;
        }
    }
}
