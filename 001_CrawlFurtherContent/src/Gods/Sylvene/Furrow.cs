/*
 * Keeps, for each furrow id, the ordered list of seeds planted in it and the vine objects spawned
 * between consecutive seeds. Add prunes stale entries, lays vines from the previous seed to the
 * new one, then appends it. Close replants the furrow through Orchard, and Wither despawns its
 * vines and drops both lists. Ids come from Orchard.NewFurrow, and id 0 means no furrow.
 */
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // per-furrow chains of seeds, with vines laid between each seed and the one before it
    public static class Furrow {
        const float VineStep = 12.0f;
        static readonly Dictionary<int, List<SeedFx>> s_rows = new Dictionary<int, List<SeedFx>>();
        static readonly Dictionary<int, List<GameObject>> s_vines = new Dictionary<int, List<GameObject>>();

        public static void Add(int id, SeedFx seed) {
            // Id 0 is never tracked, so a seed outside any furrow gets no vines and keeps its
            // furrow value.
            if (seed == null || id == 0) return;
            seed.furrow = id;
            List<SeedFx> row;
            if (!s_rows.TryGetValue(id, out row)) s_rows[id] = row = new List<SeedFx>();
            // Pooled seeds can be inactive or reassigned to another furrow, so they are dropped
            // before the previous seed is picked.
            row.RemoveAll(s => s == null || !s.isActiveAndEnabled || s.furrow != id);
            if (row.Count > 0) Lay(id, row[row.Count - 1].Pos, seed.Pos);
            row.Add(seed);
        }

        // the closing flash: every seed of the furrow ripens together
        public static void Close(int id) {
            Orchard.RipenTogether(id);
        }

        // despawns the furrow's vines and forgets the furrow
        public static void Wither(int id) {
            List<GameObject> v;
            if (s_vines.TryGetValue(id, out v))
                foreach (var g in v) if (g != null && g.activeInHierarchy && !SystemMain.GetDeloadInProgress()) SystemPool.Despawn(g);
            s_vines.Remove(id);
            s_rows.Remove(id);
        }

        static void Lay(int id, Vector2 a, Vector2 b) {
            if (SylveneFx.FurrowVine == null) return;
            Vector2 d = b - a;
            float len = d.magnitude;
            // Gaps under 2 or over 60 units get no vine.
            if (len < 2f || len > 60f) return;
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            List<GameObject> list;
            if (!s_vines.TryGetValue(id, out list)) s_vines[id] = list = new List<GameObject>();
            // One segment per 12 units, at least one: a 36 unit gap gets three segments centered
            // at 1/6, 1/2 and 5/6 of the way, each rotated along the gap.
            int segs = Mathf.Max(1, Mathf.RoundToInt(len / VineStep));
            for (int i = 0; i < segs; i++) {
                var g = FxFactory.SpawnOwned(SylveneFx.FurrowVine, a + d * ((i + 0.5f) / segs), null, ang);
                if (g != null) list.Add(g);
            }
        }
    }
}
