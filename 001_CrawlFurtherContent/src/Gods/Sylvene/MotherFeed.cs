/*
 * Keeps a static list of enabled Mother monsters, adding each on enable and removing it on
 * disable. Orchard.PodBurst calls Fed when a pod bursts near the hero. Fed heals each live Mother
 * by 0.5, shows the heal indicator and the feed flourish, and launches a wisp from just above the
 * burst that seeks her. NightshadeGarden gives another monster two seed hooks: hiding nearby seeds
 * for six seconds and planting two hidden seeds around the hero.
 */
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // every live Mother is fed whenever a pod bursts near the hero
    public class MotherFeed : SylveneBehaviour {
        public const float Heal = 0.5f;
        public static exSpriteAnimClip FeedClip;

        static readonly List<MotherFeed> s_live = new List<MotherFeed>();

        protected override void OnEnable() {
            base.OnEnable();
            // The Contains check avoids a duplicate entry if enable runs twice without a disable.
            if (!s_live.Contains(this)) s_live.Add(this);
        }

        protected override void OnDisable() {
            base.OnDisable();
            s_live.Remove(this);
        }

        // heals her through her own Monster.Heal and sends a wisp from the burst to her
        public static void Fed(Vector2 at) {
            // Walks the list backwards; dead or destroyed entries are skipped, not removed.
            for (int i = s_live.Count - 1; i >= 0; i--) {
                var m = s_live[i];
                if (m == null || !m.Alive) continue;
                m.Monster.Heal(Heal);
                ModInd.Heal(m.gameObject);
                m.Flourish(FeedClip);
                var wsp = SylveneFx.Wisp != null ? SystemPool.Spawn(SylveneFx.Wisp, new Vector3(at.x, at.y + 4f, 0)) : null;
                var w = wsp != null ? wsp.GetComponent<WispFx>() : null;
                if (w != null) w.Seek(m.transform);
            }
        }
    }

    // hides every seed in range for a while
    public class NightshadeGarden : SylveneBehaviour {
        public const float Range = 60.0f, Hidden = 6.0f;

        public void ModSylShade() {
            if (!Alive) return;
            foreach (var s in global::CrawlFurther.Monsters.Registered<SeedFx>.Snapshot())
                if (s != null && Near(s.Pos, Me, Range)) s.Hide(Hidden);
        }

        // two hidden seeds sprout around the hero
        public void ModSylPlantTwo() {
            if (!Alive) return;
            Vector2 at = HeroPos;
            float roll = Random.Range(0f, 360f);
            for (int i = 0; i < 2; i++) {
                // Two directions 150 degrees apart from a random start, each 16 to 24 units out.
                Vector2 d = (Vector2)(Quaternion.Euler(0, 0, roll + i * 150f) * Vector2.right)
                    * Random.Range(16f, 24f);
                // Planting starts from the hero's position, not from the monster's.
                var s = Orchard.Plant(SylveneFx.Seed, at, at + d, Own);
                if (s != null) s.Hide(Hidden);
            }
        }
    }
}
