/*
 * Gives a husk monster two hooks that act on the shared seed registry: shaking ripe seeds loose
 * and sowing new ones through Orchard.Plant.
 */
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene {
    // shakes loose every ripe seed within range
    public class HuskShake : SylveneBehaviour {
        public const float Range = 40.0f, Beat = 0.25f;

        public void ModSylShake() {
            if (!Alive) return;
            foreach (var s in global::CrawlFurther.Monsters.Registered<SeedFx>.Snapshot())
                if (s != null && s.Ripe && Near(s.Pos, Me, Range)) s.ShakeLoose(Beat);
        }

        // sows two seeds ahead of it, one to each side
        public void ModSylHuskSow() {
            if (!Alive) return;
            // side is the facing turned 90 degrees, so facing right puts the seeds at offsets (30,
            // -14) and (30, 14) from the husk.
            Vector2 fw = Face, side = new Vector2(-fw.y, fw.x);
            foreach (float s in new[] { -1f, 1f })
                Orchard.Plant(SylveneFx.Seed, Me, Me + fw * 30.0f + side * (14.0f * s), Own);
        }
    }
}
