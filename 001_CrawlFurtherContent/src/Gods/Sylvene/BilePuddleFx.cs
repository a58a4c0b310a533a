/*
 * Marks the hero with Spoiled.Mark on every frame they stand inside the puddle's footprint.
 */
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene {
    public class BilePuddleFx : MonoBehaviour {
        public const float Life = 4.0f;
        const float HalfW = 9.0f, HalfH = 4.0f;

        void Update() {
            var hero = Util.ModUtil.Hero();
            if (hero == null) return;
            Vector2 off = (Vector2)hero.transform.position - (Vector2)transform.position;
            // Ellipse test with half-widths 9 and 4: a hero offset of (6, 2) gives 0.44 + 0.25 =
            // 0.69, so the hero is inside.
            if (off.x * off.x / (HalfW * HalfW) + off.y * off.y / (HalfH * HalfH) <= 1.0f) Spoiled.Mark(hero);
        }
    }
}
