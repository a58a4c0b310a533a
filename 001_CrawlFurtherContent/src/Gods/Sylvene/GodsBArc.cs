/*
 * Builds a damaging swipe by cloning a named vanilla effect. When the sprite sheet has the
 * animation, it reskins the clone with a one-shot clip whose damage window opens on damageFrame
 * and closes on the next frame. The object of the vanilla clip's first AnimSound event carries
 * over, so the swipe keeps its sound. Without the art, it only sets damage and arms the clone
 * through Strike.ArmSwipe2. Returns null when the vanilla effect cannot be cloned.
 */
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // a vanilla swipe reskinned from a mod sprite sheet; keeps the vanilla arc when the art is missing
    internal static class GodsBArc {
        public static GameObject Swipe(string name, string vanilla, string art, string anim, int ox, int oy, float damage, float knock,
                                       Status status = null, float statusChance = 1f, float stun = -1f, int damageFrame = 0) {
            var go = FxFactory.Clone(vanilla, name);
            if (go == null) return null;
            var sheet = SpriteSheets.Get(art);
            if (sheet == null || !sheet.Has(anim)) {
                Plugin.Log.LogWarning("GodsBArc " + name + ": missing " + art + "/" + anim + ", keeping the vanilla arc");
                FxFactory.SetDamage(go, damage, -1f, knock, status, statusChance, stun, null, null, true);
                Strike.ArmSwipe2(go);
                return go;
            }
            // Stays null when the vanilla clip has no AnimSound event with an object, and then no
            // sound event is added.
            Object sound = null;
            var animator = go.GetComponent<exSpriteAnimation>();
            var old = animator != null ? animator.defaultAnimation : null;
            if (old != null && old.eventInfos != null)
                foreach (var ev in old.eventInfos)
                    if (ev != null && ev.methodName == "AnimSound" && ev.objectParam != null) { sound = ev.objectParam; break; }
            // The vanilla effect's children are removed before the new skin goes on.
            FxFactory.StripChildren(go, new string[0]);
            var clip = new ClipBuilder(sheet, anim, name + "Clip").Once()
                .Ev(damageFrame, "AnimDamageOn").Ev(damageFrame + 1, "AnimDamageOff");
            if (sound != null) clip.EvO(0, "AnimSound", sound, 0f);
            FxFactory.Reskin(go, clip.Build(), sheet);
            Strike.ArtAt(go, art, ox, oy);
            var spr = go.GetComponent<exSprite>();
            // Resets any tint to white, so the sheet's colors are drawn unaltered.
            if (spr != null) spr.color = Color.white;
            FxFactory.SetEffect(go, true, 0f, 0f, 0f, null, null, null, null, null);
            FxFactory.SetDamage(go, damage, -1f, knock, status, statusChance, stun, false, null, true);
            FxKit.NoTint(go);
            return go;
        }
    }
}
