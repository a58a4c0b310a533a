using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    // Bel's own combat art, for the bits the vanilla pack doesn't cover.
    public static class BelArt
    {
        /// <summary>
        /// A blood splash rebuilt from our own pack, to replace the vanilla one in Player.m_spawnOnHit.
        /// It is a copy of the vanilla prefab, reskinned with our clips.
        /// </summary>
        public static GameObject HitSplat(string name, string sheet, int gx, int gy)
        {
            SpriteSheet s = SpriteSheets.Get(sheet);
            GameObject o = FxFactory.Clone("BloodSplashGenericRandom", name);
            if (o == null || s == null || !s.Has("Play"))
            {
                if (o != null)
                {
                    UnityEngine.Object.Destroy(o);
                }
                return null;
            }
            FxFactory.StripChildren(o);

            exSpriteAnimClip a = new ClipBuilder(s, "Play", name + "A").Once().Build();
            // two variants when the pack has them, so repeated hits are not identical.
            exSpriteAnimClip b = s.Has("Play2")
                ? new ClipBuilder(s, "Play2", name + "B").Once().Build()
                : null;
            FxFactory.Reskin(o, a, s);
            FxFactory.SetEffect(o, true, 0f, 0f, 0f, null, null, null, null, false);

            exSpriteAnimation an = o.GetComponent<exSpriteAnimation>();
            Effect fx = o.GetComponent<Effect>();
            if (an != null && b != null && fx != null)
            {
                an.animations = new List<exSpriteAnimClip> { a, b };
                R.Set(fx, "m_randomAnimation", true);
                R.Set(fx, "m_animationDefault", null);
            }
            FxKit.NoTint(o);
            foreach (exSprite c in o.GetComponentsInChildren<exSprite>(true))
            {
                c.color = Color.white;
            }
            Strike.ArtAt(o, sheet, gx, gy);
            return o;
        }

        /// <summary>
        /// Wears a splash on a player: every entry of Player.m_spawnOnHit whose object is vanilla
        /// blood is pointed at it.
        /// </summary>
        public static void UseHitSplat(Player p, GameObject splat)
        {
            if (p == null || splat == null)
            {
                return;
            }
            DamageEffectData[] a = R.Get<DamageEffectData[]>(p, "m_spawnOnHit");
            if (a == null)
            {
                return;
            }
            foreach (DamageEffectData d in a)
            {
                if (d != null && d.m_object != null && d.m_object.name.StartsWith("BloodSplash"))
                {
                    d.m_object = splat;
                }
            }
        }
    }
}
