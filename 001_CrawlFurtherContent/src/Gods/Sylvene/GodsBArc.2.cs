/*
 * Builds a melee swipe effect by cloning a vanilla effect. When the named sheet has the animation,
 * the clone is reskinned with a one-shot clip whose damage turns on at damageFrame and off one
 * frame later. The first AnimSound event object of the vanilla clip is carried over to frame 0 of
 * the new clip. When the art is missing, the clone keeps its vanilla visuals, gets only the damage
 * settings and swipe arming, and a warning is logged. Null is returned only when the clone itself
 * fails.
 */
using System;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrawlFurther.Content.Gods.Sylvene
{
    internal static class GodsBArc
    {
        public static GameObject Swipe(string name, string vanilla, string art, string anim, int ox, int oy,
            float damage, float knock, Status status = null, float statusChance = 1f, float stun = -1f, int damageFrame = 0)
        {
            GameObject g = FxFactory.Clone(vanilla, name);
            if (g == null)
            {
                return null;
            }
            SpriteSheet s = SpriteSheets.Get(art);
            if (s == null || !s.Has(anim))
            {
                Plugin.Log.LogWarning("GodsBArc " + name + ": missing " + art + "/" + anim + ", keeping the vanilla arc");
                // This fallback never calls Strike.ArtAt, so ox and oy have no effect when the art
                // is missing.
                FxFactory.SetDamage(g, damage, -1f, knock, status, statusChance, stun, null, null, true);
                Strike.ArmSwipe2(g);
                return g;
            }
            // the blade cuts where the sprite is drawn, so the hit rides the same frames and the same painted reach as the art.
            Object sound = null;
            exSpriteAnimation sx = g.GetComponent<exSpriteAnimation>();
            // The sound is read from the old default clip before the object is stripped and
            // reskinned.
            exSpriteAnimClip old = sx != null ? sx.defaultAnimation : null;
            if (old != null && old.eventInfos != null)
            {
                foreach (exSpriteAnimClip.EventInfo ev in old.eventInfos)
                {
                    if (ev != null && ev.methodName == "AnimSound" && ev.objectParam != null)
                    {
                        sound = ev.objectParam;
                        break;
                    }
                }
            }
            FxFactory.StripChildren(g);
            ClipBuilder b = new ClipBuilder(s, anim, name + "Clip")
                .Once()
                .Ev(damageFrame, "AnimDamageOn")
                .Ev(damageFrame + 1, "AnimDamageOff");
            if (sound != null)
            {
                b.EvO(0, "AnimSound", sound, 0f);
            }
            FxFactory.Reskin(g, b.Build(), s);
            Strike.ArtAt(g, art, ox, oy);
            exSprite es = g.GetComponent<exSprite>();
            if (es != null)
            {
                es.color = Color.white;
            }
            FxFactory.SetEffect(g);
            // Unlike the fallback, this path passes false where the fallback passes null, and it
            // also calls SetEffect and NoTint.
            FxFactory.SetDamage(g, damage, -1f, knock, status, statusChance, stun, false, null, true);
            FxKit.NoTint(g);
            return g;
        }
    }
}
