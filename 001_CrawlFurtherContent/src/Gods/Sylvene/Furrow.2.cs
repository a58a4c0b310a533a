/*
 * Tracks, per furrow id, the row of seeds planted into it and the vine segments drawn between
 * them. Add links each new seed to the last live seed of its row through Lay. Close hands the id
 * to Orchard.RipenTogether. Wither despawns that id's vines and forgets both lists. Both
 * dictionaries are static, so entries persist across callers until Wither removes them.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public static class Furrow
    {
        private const float VineStep = 12f;
        private static readonly Dictionary<int, List<SeedFx>> s_rows = new Dictionary<int, List<SeedFx>>();
        private static readonly Dictionary<int, List<GameObject>> s_vines = new Dictionary<int, List<GameObject>>();

        public static void Add(int id, SeedFx seed)
        {
            // Id 0 stands for no furrow, since Orchard.NewFurrow starts at 1, so such seeds are
            // not tracked.
            if (seed == null || id == 0)
            {
                return;
            }
            seed.furrow = id;
            List<SeedFx> row;
            if (!s_rows.TryGetValue(id, out row))
            {
                s_rows[id] = row = new List<SeedFx>();
            }
            // Destroyed or disabled seeds are pruned first, along with any since stamped with
            // another furrow, so the new vine always starts from a seed that is still in this row.
            row.RemoveAll(s => s == null || !s.isActiveAndEnabled || s.furrow != id);
            if (row.Count > 0)
            {
                // each new seed is joined to the last one in the row by a vine
                Lay(id, row[row.Count - 1].Pos, seed.Pos);
            }
            row.Add(seed);
        }

        public static void Close(int id)
        {
            Orchard.RipenTogether(id);
        }

        public static void Wither(int id)
        {
            List<GameObject> vines;
            if (s_vines.TryGetValue(id, out vines))
            {
                foreach (GameObject v in vines)
                {
                    // While a deload is in progress no despawn is attempted, yet the id is still
                    // forgotten below.
                    if (v != null && v.activeInHierarchy && !SystemMain.GetDeloadInProgress())
                    {
                        SystemPool.Despawn(v);
                    }
                }
            }
            s_vines.Remove(id);
            s_rows.Remove(id);
        }

        private static void Lay(int id, Vector2 a, Vector2 b)
        {
            if (SylveneFx.FurrowVine == null)
            {
                return;
            }
            Vector2 d = b - a;
            float len = d.magnitude;
            // Seeds closer than 2 units or farther than 60 get no vine.
            if (len < 2f || len > 60f)
            {
                return;
            }
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            List<GameObject> vines;
            if (!s_vines.TryGetValue(id, out vines))
            {
                s_vines[id] = vines = new List<GameObject>();
            }
            // There is one segment per VineStep of length, with at least one. A 36-unit gap gives
            // 3 segments centred at 1/6, 3/6 and 5/6 of the way, all turned to the gap's angle.
            int n = Mathf.Max(1, Mathf.RoundToInt(len / VineStep));
            for (int i = 0; i < n; i++)
            {
                GameObject v = FxFactory.SpawnOwned(SylveneFx.FurrowVine, a + d * ((i + 0.5f) / n), null, ang);
                if (v != null)
                {
                    vines.Add(v);
                }
            }
        }
    }
}
